// Stand-in for the platform's Kingdee.BOS.Resource.ResManager: returns the text it is given, formatted with the arguments.
namespace Kingdee.BOS.Resource
{
    public static class ResManager
    {
        public static string LoadKDString(string text, string resourceId)
        {
            return text;
        }

        public static string LoadKDString(string text, string resourceId, SubSystemType subSystem, params object[] args)
        {
            if (text == null || args == null || args.Length == 0)
            {
                return text;
            }
            return string.Format(text, args);
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ConstString: named constants of business flow; its WriteBackType holds the same values as Core.BusinessFlow.WriteBackType.
namespace Kingdee.BOS.Core.BusinessFlow
{
    public static class ConstString
    {
        public enum WriteBackType
        {
            Normal = 0,
            Over = 1,
            Close = 2,
            Verse = 3,
            重复反写 = 4,
            CVal = 5
        }
    }
}

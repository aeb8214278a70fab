// Stand-in for the platform's Kingdee.BOS.Core.MsgCodeString: the codes exceptions are raised with.
namespace Kingdee.BOS.Core
{
    public static class MsgCodeString
    {
        public const string KDException = "KDException";
    }
}

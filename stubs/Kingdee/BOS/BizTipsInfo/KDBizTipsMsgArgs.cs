// Stand-in for the platform's Kingdee.BOS.BizTipsInfo.KDBizTipsMsgArgs: where an error a tip is asked for arose (form and method).
namespace Kingdee.BOS.BizTipsInfo
{
    public class KDBizTipsMsgArgs
    {
        public string FormId { get; set; }

        public string MethodName { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Objects.WeiXin.KDWeiXinResult: the outcome of a WeChat or chat platform menu call.
namespace Kingdee.BOS.Core.Objects.WeiXin
{
    public class KDWeiXinResult
    {
        public int Resultcode { get; set; }

        public string Message { get; set; }

        public string BackInfo { get; set; }
    }
}

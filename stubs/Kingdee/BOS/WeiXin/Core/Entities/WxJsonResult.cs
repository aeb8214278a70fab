// Stand-in for the platform's Kingdee.BOS.WeiXin.Core.Entities.WxJsonResult: enterprise WeChat's answer to a call.
namespace Kingdee.BOS.WeiXin.Core.Entities
{
    public class WxJsonResult
    {
        public int errcode { get; set; }

        public string errmsg { get; set; }
    }
}

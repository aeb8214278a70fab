// Stand-in for the platform's Kingdee.BOS.MpWeiXin.Entities.WxJsonResult: the WeChat official account platform's answer to a call.
namespace Kingdee.BOS.MpWeiXin.Entities
{
    public class WxJsonResult
    {
        public int errcode { get; set; }

        public string errmsg { get; set; }
    }
}

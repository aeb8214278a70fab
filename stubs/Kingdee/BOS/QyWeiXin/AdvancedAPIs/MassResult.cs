// Stand-in for the platform's Kingdee.BOS.QyWeiXin.AdvancedAPIs.MassResult: enterprise WeChat's answer to a message send.
namespace Kingdee.BOS.QyWeiXin.AdvancedAPIs
{
    public class MassResult
    {
        public int errcode { get; set; }

        public string errmsg { get; set; }
    }
}

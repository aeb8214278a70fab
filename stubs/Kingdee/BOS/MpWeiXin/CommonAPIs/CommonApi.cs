// Stand-in for the platform's Kingdee.BOS.MpWeiXin.CommonAPIs.CommonApi: the WeChat official account menu interface, which no machine here reaches; answers unreachable.
using Kingdee.BOS.MpWeiXin.Entities;
using Kingdee.BOS.MpWeiXin.Entities.Menu;

namespace Kingdee.BOS.MpWeiXin.CommonAPIs
{
    public static class CommonApi
    {
        public static GetMenuResult GetMenu(string accessToken)
        {
            return null;
        }

        public static WxJsonResult CreateMenu(string accessToken, ButtonGroup buttonData)
        {
            return new WxJsonResult { errcode = -1, errmsg = "WeChat unreachable" };
        }

        public static WxJsonResult DeleteMenu(string accessToken)
        {
            return new WxJsonResult { errcode = -1, errmsg = "WeChat unreachable" };
        }
    }
}

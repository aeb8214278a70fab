// Stand-in for the platform's Kingdee.BOS.QyWeiXin.CommonAPIs.CommonApi: the enterprise WeChat menu interface, which no machine here reaches; answers unreachable.
using Kingdee.BOS.QyWeiXin.Entities.Menu;
using Kingdee.BOS.WeiXin.Core.Entities;

namespace Kingdee.BOS.QyWeiXin.CommonAPIs
{
    public static class CommonApi
    {
        public static WxJsonResult CreateMenu(string accessToken, int agentId, ButtonGroup buttonData)
        {
            return new WxJsonResult { errcode = -1, errmsg = "enterprise WeChat unreachable" };
        }

        public static WxJsonResult DeleteMenu(string accessToken, int agentId)
        {
            return new WxJsonResult { errcode = -1, errmsg = "enterprise WeChat unreachable" };
        }
    }
}

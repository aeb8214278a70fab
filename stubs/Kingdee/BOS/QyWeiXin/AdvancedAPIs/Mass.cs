// Stand-in for the platform's Kingdee.BOS.QyWeiXin.AdvancedAPIs.Mass: enterprise WeChat's message sending, which no machine here reaches; every send answers unreachable.
using System.Collections.Generic;
using Kingdee.BOS.QyWeiXin.Entities;

namespace Kingdee.BOS.QyWeiXin.AdvancedAPIs
{
    public static class Mass
    {
        public static MassResult SendNews(string accessToken, string toUser, string toParty, string toTag, string agentId, List<Article> articles, int safe)
        {
            return Unreachable();
        }

        public static MassResult SendText(string accessToken, string toUser, string toParty, string toTag, string agentId, string content, int safe)
        {
            return Unreachable();
        }

        private static MassResult Unreachable()
        {
            return new MassResult { errcode = -1, errmsg = "enterprise WeChat unreachable" };
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Objects.WeiXin.WeiXinUserMapping: a user's binding to a WeChat account.
namespace Kingdee.BOS.Core.Objects.WeiXin
{
    public class WeiXinUserMapping
    {
        public string AppID { get; set; }

        public string OpenID { get; set; }

        public string UserID { get; set; }

        public string AgentID { get; set; }

        public WeiXinOfficialAccountType OfficialAccType { get; set; }

        public WeiXinOfficialAccountType AccType { get; set; }
    }
}

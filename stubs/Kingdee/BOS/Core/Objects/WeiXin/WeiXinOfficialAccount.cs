// Stand-in for the platform's Kingdee.BOS.Core.Objects.WeiXin.WeiXinOfficialAccount: a WeChat official or enterprise account with its agents.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Objects.WeiXin
{
    public class WeiXinOfficialAccount
    {
        public WeiXinOfficialAccount()
        {
            this.QyAgents = new List<WeiXinQyAgent>();
        }

        public string Number { get; set; }

        public string Name { get; set; }

        public WeiXinOfficialAccountType OfficialAccType { get; set; }

        public string AppId { get; set; }

        public string AppSecret { get; set; }

        public bool UseWeiXinFile { get; set; }

        public List<WeiXinQyAgent> QyAgents { get; set; }
    }
}

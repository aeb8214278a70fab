// Stand-in for the platform's Kingdee.BOS.Core.Objects.WeiXin.WeiXinQyAgent: an application (agent) of an enterprise WeChat account.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Objects.WeiXin
{
    public class WeiXinQyAgent
    {
        public WeiXinQyAgent()
        {
            this.Crops = new List<WeiXinQyCrop>();
        }

        public string AgentName { get; set; }

        public int AgentId { get; set; }

        public string AgentSecret { get; set; }

        public List<WeiXinQyCrop> Crops { get; set; }
    }
}

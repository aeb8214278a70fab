// Stand-in for the platform's Kingdee.Xuntong.Api.Request.LightAppInfoMsg: a light-app message push request to the mobile chat platform.
using System.Collections.Generic;

namespace Kingdee.Xuntong.Api.Request
{
    public class LightAppInfoMsg
    {
        public string appId { get; set; }

        public string appSecret { get; set; }

        public string sourceId { get; set; }

        public string senderId { get; set; }

        public string title { get; set; }

        public string itemtitle { get; set; }

        public string content { get; set; }

        public string url { get; set; }

        public string headImg { get; set; }

        public List<Paramsinfo> Paramsinfo { get; set; }
    }
}

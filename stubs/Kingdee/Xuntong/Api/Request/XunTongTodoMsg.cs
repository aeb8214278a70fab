// Stand-in for the platform's Kingdee.Xuntong.Api.Request.XunTongTodoMsg: a to-do push request to the mobile chat platform.
using System.Collections.Generic;

namespace Kingdee.Xuntong.Api.Request
{
    public class XunTongTodoMsg
    {
        public string appId { get; set; }

        public string title { get; set; }

        public string itemtitle { get; set; }

        public string content { get; set; }

        public string url { get; set; }

        public string passUrl { get; set; }

        public string headImg { get; set; }

        public string sourceId { get; set; }

        public List<Paramsinfo> Paramsinfo { get; set; }

        public bool sync { get; set; }

        public string tagId { get; set; }

        public int todoType { get; set; }
    }
}

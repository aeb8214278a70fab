// Stand-in for the platform's Kingdee.BOS.Mobile.DataEnties.MobileMessage: a news message to an enterprise WeChat application.
using System.Collections.Generic;

namespace Kingdee.BOS.Mobile.DataEnties
{
    public class MobileMessage
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public string MessageUrl { get; set; }

        public string PicUrl { get; set; }

        public string SourceType { get; set; }

        public string SourceId { get; set; }

        public string Status { get; set; }

        public string AppId { get; set; }

        public int AgentId { get; set; }

        public List<string> Users { get; set; }

        public string UseridList { get; set; }
    }
}

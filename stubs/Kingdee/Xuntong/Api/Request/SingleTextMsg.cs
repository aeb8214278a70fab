// Stand-in for the platform's Kingdee.Xuntong.Api.Request.SingleTextMsg: a single text-card push request to the mobile chat platform.
using System.Collections.Generic;

namespace Kingdee.Xuntong.Api.Request
{
    public class SingleTextMsg
    {
        public string AppId { get; set; }

        public string Date { get; set; }

        public string Text { get; set; }

        public string Title { get; set; }

        public string Url { get; set; }

        public List<string> Users { get; set; }

        public string Zip { get; set; }

        public string pub { get; set; }

        public string pubkey { get; set; }

        public bool isPrivate { get; set; }

        public int todo { get; set; }

        public string ToEid { get; set; }

        public string ToEids { get; set; }

        public string todoMsgIds { get; set; }
    }
}

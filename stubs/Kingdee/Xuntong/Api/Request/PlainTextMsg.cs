// Stand-in for the platform's Kingdee.Xuntong.Api.Request.PlainTextMsg: a plain-text push request to the mobile chat platform.
using System.Collections.Generic;

namespace Kingdee.Xuntong.Api.Request
{
    public class PlainTextMsg
    {
        public List<string> openId { get; set; }

        public string plainText { get; set; }

        public string pub { get; set; }

        public string pubkey { get; set; }

        public bool isPrivate { get; set; }

        public int todo { get; set; }

        public string ToEid { get; set; }

        public string ToEids { get; set; }

        public string todoMsgIds { get; set; }
    }
}

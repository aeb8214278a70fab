// Stand-in for the platform's Kingdee.BOS.Msg.AbstractXTMessage: what every message to the mobile chat platform carries (public account, receivers, text).
using System.Collections.Generic;

namespace Kingdee.BOS.Msg
{
    public abstract class AbstractXTMessage
    {
        public string MsgAppID { get; set; }

        public List<XTReceiverInfo> SourceUsers { get; set; }

        public bool IsBackMsg { get; set; }

        public int dbId { get; set; }

        public string ToEid { get; set; }

        public string ToEids { get; set; }

        public string TodoMsgIds { get; set; }

        public string AppId { get; set; }

        public string PubAcctCode { get; set; }

        public string PubAcctKey { get; set; }

        public bool IsOpenUser { get; set; }

        public List<string> Users { get; set; }

        public string Text { get; set; }

        public string msgSource { get; set; }

        public string msgSummary { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.MsgCountAndUrl: the unread message count of an alert plan and its newest message.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class MsgCountAndUrl
    {
        public string MessageType { get; set; }

        public int MessageCount { get; set; }

        public int Level { get; set; }

        public string MessageId { get; set; }
    }
}

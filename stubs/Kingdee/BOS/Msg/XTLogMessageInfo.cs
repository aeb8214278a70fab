// Stand-in for the platform's Kingdee.BOS.Msg.XTLogMessageInfo: a logged chat platform message with its resend attempts and receivers.
using System.Collections.Generic;

namespace Kingdee.BOS.Msg
{
    public class XTLogMessageInfo : ErrorLogMessage
    {
        public List<XTLogMsgEntity> ResendList { get; set; }

        public bool IsDelete { get; set; }

        public string TodoMsgIds { get; set; }

        public bool IsRealMsg { get; set; }

        public List<long> UserIds { get; set; }

        public List<string> UserNames { get; set; }
    }
}

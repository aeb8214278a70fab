// Stand-in for the platform's Kingdee.BOS.Msg.XTLogMsgEntity: one resend attempt of a logged chat platform message.
using System;

namespace Kingdee.BOS.Msg
{
    public class XTLogMsgEntity
    {
        public DateTime Time { get; set; }

        public string Status { get; set; }

        public string ErrorInfo { get; set; }
    }
}

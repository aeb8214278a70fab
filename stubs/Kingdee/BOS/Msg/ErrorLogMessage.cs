// Stand-in for the platform's Kingdee.BOS.Msg.ErrorLogMessage: one logged send to the mobile chat platform.
using System;

namespace Kingdee.BOS.Msg
{
    public class ErrorLogMessage
    {
        public bool IsBackMsg { get; set; }

        public int id { get; set; }

        public bool isSuccess { get; set; }

        public string msgSource { get; set; }

        public string msgSummary { get; set; }

        public DateTime msgtime { get; set; }

        public XTMsgType msgType { get; set; }

        public string msgBody { get; set; }

        public string errorInfo { get; set; }

        public string OriginalData { get; set; }
    }
}

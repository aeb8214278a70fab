// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnCardDisplayData: a message shown on a user's alert card (T_BAS_WARNCARDDISPLAYDATA row).
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnCardDisplayData
    {
        public long Id { get; set; }

        public string FidMsgID { get; set; }

        public string Data { get; set; }

        public DateTime CreateTime { get; set; }

        public string WarnId { get; set; }

        public string MessageID { get; set; }

        public int WarnLevel { get; set; }

        public int ProcessStatus { get; set; }

        public int MegerStatus { get; set; }
    }
}

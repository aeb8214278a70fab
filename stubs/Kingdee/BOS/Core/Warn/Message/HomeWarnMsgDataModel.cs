// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.HomeWarnMsgDataModel: an alert message of the workbench.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class HomeWarnMsgDataModel
    {
        public DateTime FCreateTime { get; set; }

        public string FMergeTitle { get; set; }

        public string FMessageId { get; set; }

        public int FProcessStatus { get; set; }

        public string FWarnId { get; set; }

        public int FWarnLevel { get; set; }

        public string FWarnName { get; set; }

        public bool IsShowProcess { get; set; }
    }
}

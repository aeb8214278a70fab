// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.WarnDynamicModel: the latest run of an alert plan.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Warn.Message
{
    public class WarnDynamicModel
    {
        public string WarnId { get; set; }

        public string Date { get; set; }

        public string Time { get; set; }

        public string WarnName { get; set; }

        public int Status { get; set; }

        public DateTime NextExecuteTime { get; set; }
    }
}

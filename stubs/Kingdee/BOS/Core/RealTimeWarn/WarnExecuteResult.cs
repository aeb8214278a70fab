// Stand-in for the platform's Kingdee.BOS.Core.RealTimeWarn.WarnExecuteResult: the run record of a real-time alert plan.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.RealTimeWarn
{
    public class WarnExecuteResult
    {
        public string BillNo { get; set; }

        public string Name { get; set; }

        public string ObjectTypeId { get; set; }

        public string ExecuteStatus { get; set; }

        public DateTime ExecuteTime { get; set; }

        public int Executor { get; set; }

        public string ExecuteInfo { get; set; }

        public List<WarnExecuteRstDetail> ExecuteResultDetail { get; set; }
    }
}

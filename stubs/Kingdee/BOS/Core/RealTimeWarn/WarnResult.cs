// Stand-in for the platform's Kingdee.BOS.Core.RealTimeWarn.WarnResult: the outcome of running the real-time alerts of an operation.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.RealTimeWarn
{
    public class WarnResult
    {
        public bool IsWarning { get; set; }

        public string ObjectTypeId { get; set; }

        public string OperationCode { get; set; }

        public RLWarnData WarnData { get; set; }

        public List<WarnMessageInfo> WarnMessageInfo { get; set; }
    }
}

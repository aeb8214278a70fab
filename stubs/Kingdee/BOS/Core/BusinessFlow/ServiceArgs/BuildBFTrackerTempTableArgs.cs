// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ServiceArgs.BuildBFTrackerTempTableArgs: what flow rows to gather into a temporary table.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.BusinessFlow.ServiceArgs
{
    public class BuildBFTrackerTempTableArgs
    {
        public string FormId { get; set; }

        public string EntityKey { get; set; }

        public long[] EntityIds { get; set; }

        public string IdsTempTableName { get; set; }

        public bool IsInt64 { get; set; }

        public bool IsNewTracker { get; set; }

        public List<string> TableNames { get; set; }
    }
}

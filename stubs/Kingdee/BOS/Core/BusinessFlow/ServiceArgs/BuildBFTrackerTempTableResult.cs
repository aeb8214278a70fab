// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ServiceArgs.BuildBFTrackerTempTableResult: the temporary table of gathered flow rows.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.BusinessFlow.ServiceArgs
{
    public class BuildBFTrackerTempTableResult
    {
        public string TempTableName { get; set; }

        public List<string> TableColumns { get; set; }

        public Dictionary<string, string> SIDColumnsAlias { get; set; }

        public Dictionary<string, List<string>> RepeateColumnAlias { get; set; }
    }
}

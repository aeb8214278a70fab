// Stand-in for the platform's Kingdee.BOS.Core.CloudHealthCenter.ClearService.ClearContext: what a data-clearing run is given (context, task, deadline).
using System;

namespace Kingdee.BOS.Core.CloudHealthCenter.ClearService
{
    public class ClearContext
    {
        public Context Context { get; set; }

        public string TaskId { get; set; }

        public string TaskThreadId { get; set; }

        public DateTime ExecuteEndTime { get; set; }
    }
}

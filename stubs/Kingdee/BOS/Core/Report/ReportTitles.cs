// Stand-in for the platform's Kingdee.BOS.Core.Report.ReportTitles: the titles shown above a report's grid, by key.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Report
{
    public class ReportTitles
    {
        public Dictionary<string, object> Titles { get; set; } = new Dictionary<string, object>();
    }
}

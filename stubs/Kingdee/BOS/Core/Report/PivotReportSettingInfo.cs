// Stand-in for the platform's Kingdee.BOS.Core.Report.PivotReportSettingInfo: the rows, columns and values of a cross (pivot) report.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Report
{
    public class PivotReportSettingInfo
    {
        public List<string> RowFields { get; set; } = new List<string>();

        public List<string> ColumnFields { get; set; } = new List<string>();

        public List<string> ValueFields { get; set; } = new List<string>();
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Report.PivotGridReport: the holder of a cross report's data.
using System.Data;

namespace Kingdee.BOS.Core.Report
{
    public class PivotGridReport : IPivotGridReport
    {
        public DataTable DataSource { get; set; }

        public ReportProperty ReportProperty { get; set; }

        public ReportTitles ReportTitles { get; set; }

        public PivotReportSettingInfo SettingInfo { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Report.IPivotGridReport: the data of a cross (pivot) report.
using System.Data;

namespace Kingdee.BOS.Core.Report
{
    public interface IPivotGridReport
    {
        DataTable DataSource { get; set; }

        ReportProperty ReportProperty { get; set; }

        ReportTitles ReportTitles { get; set; }

        PivotReportSettingInfo SettingInfo { get; set; }
    }
}

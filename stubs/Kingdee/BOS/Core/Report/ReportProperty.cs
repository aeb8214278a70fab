// Stand-in for the platform's Kingdee.BOS.Core.Report.ReportProperty: how a report keeps and sums its data.
using Kingdee.BOS.Core.Enums;

namespace Kingdee.BOS.Core.Report
{
    public class ReportProperty
    {
        // Whether the report's temporary tables are tables or views.
        public BOSEnums.Enu_TempTableType TempTableType { get; set; }

        public bool IsGroupSummary { get; set; }

        public GroupSummaryInfo GroupSummaryInfoData { get; set; } = new GroupSummaryInfo();
    }
}

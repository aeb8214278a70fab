// Stand-in for the platform's Kingdee.BOS.Core.Report.GroupSummaryInfo: the grouping a report sums by.
namespace Kingdee.BOS.Core.Report
{
    public class GroupSummaryInfo
    {
        // The GROUP BY the user picked at run time; empty when the report sums by its own groups.
        public string DynamicFilterGroupbyString { get; set; }
    }
}

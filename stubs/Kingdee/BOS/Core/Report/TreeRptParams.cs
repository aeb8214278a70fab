// Stand-in for the platform's Kingdee.BOS.Core.Report.TreeRptParams: the parameters of a tree report.
namespace Kingdee.BOS.Core.Report
{
    public class TreeRptParams : RptParams
    {
        // The group whose rows are shown; "-1" when the tree itself is asked for.
        public string CurrentGroupID { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Report.MoveRptParams: the parameters of a paged (moving) report.
namespace Kingdee.BOS.Core.Report
{
    public class MoveRptParams : RptParams
    {
    }
}

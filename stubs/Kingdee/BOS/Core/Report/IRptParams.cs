// Stand-in for the platform's Kingdee.BOS.Core.Report.IRptParams: the parameters a report is read with.
namespace Kingdee.BOS.Core.Report
{
    public interface IRptParams
    {
    }
}

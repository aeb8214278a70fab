// Stand-in for the platform's Kingdee.BOS.Contracts.ISysReportService, a service contract of this library.
namespace Kingdee.BOS.Contracts
{
    public interface ISysReportService
    {
        System.Data.DataTable GetData(Context ctx, Kingdee.BOS.Core.Metadata.BusinessInfo info, Kingdee.BOS.Core.Report.IRptParams filter, bool isAfterQueryCloseReport = true);
    }
}

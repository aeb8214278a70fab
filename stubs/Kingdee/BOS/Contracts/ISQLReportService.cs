// Stand-in for the platform's Kingdee.BOS.Contracts.ISQLReportService, a service contract of this library.
namespace Kingdee.BOS.Contracts
{
    public interface ISQLReportService
    {
        Kingdee.BOS.Core.Report.SqlReportQueryResult CreateDirectSqlData(Context ctx, Kingdee.BOS.Core.CommonFilter.SQLFilterParameter filter, Kingdee.BOS.Core.Report.SQLDataSource sqlDataSource);
    }
}

// Stand-in for the platform's Kingdee.BOS.DataCenterInfo.SqlServerDataCenterInfo: a data centre on SQL Server.
namespace Kingdee.BOS.DataCenterInfo
{
    public class SqlServerDataCenterInfo : AbstarctDataCenterInfo
    {
        public string DatabaseEntity { get; set; }

        public bool IsWindiwsUser { get; set; }
    }
}

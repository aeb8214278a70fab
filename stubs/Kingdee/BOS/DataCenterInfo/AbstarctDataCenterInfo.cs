// Stand-in for the platform's Kingdee.BOS.DataCenterInfo.AbstarctDataCenterInfo: the connection facts of a data centre, whatever its database.
namespace Kingdee.BOS.DataCenterInfo
{
    public abstract class AbstarctDataCenterInfo : IDataCenterInfo
    {
        public string Id { get; set; }

        public DatabaseType DatabaseType { get; set; }

        public string AcctType { get; set; }

        public string ServerInstance { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public string DBAUser { get; set; }

        public string DBAPassword { get; set; }

        public string SysTimeZone { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.App.EnvironmentDetect.SqlServerDataBaseInfo: a SQL Server database as the environment checks see it.
namespace Kingdee.BOS.App.EnvironmentDetect
{
    public class SqlServerDataBaseInfo : DataBaseInfo
    {
        public string DatabaseEntity { get; set; }

        public bool IsWindiwsUser { get; set; }
    }
}

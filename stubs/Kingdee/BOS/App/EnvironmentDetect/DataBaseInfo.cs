// Stand-in for the platform's Kingdee.BOS.App.EnvironmentDetect.DataBaseInfo: a database as the environment checks see it.
namespace Kingdee.BOS.App.EnvironmentDetect
{
    public class DataBaseInfo
    {
        public string AcctType { get; set; }

        public string ServerInstance { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public string DBAUser { get; set; }

        public string DBAPassword { get; set; }

        public string SysTimeZone { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Context: plain data about the caller (data centre, user, locale, organisation).
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace Kingdee.BOS
{
    public class Context
    {
        public enum DataBaseCategory
        {
            Normal,
            Cloud,
            ODBC,
            OtherDBMS
        }

        public string DBId { get; set; }

        // The database client the context's requests go through (handed to the monitoring dispatcher).
        public IDbInfo DBClientInfo { get; set; }

        public string DataCenterName { get; set; }

        // The database the data centre really is: the code's PostgreSQL branches (sequences, catalogue reads) run as written; DBUtils translates the
        // SQL Server forms of its common SQL and the Oracle forms of the branches it shares with other databases.
        public DatabaseType DatabaseType { get; set; } = DatabaseType.PostgreSQL;

        public long UserId { get; set; }

        public string UserName { get; set; }

        public CultureInfo UserLocale { get; set; } = new CultureInfo(2052);

        public CultureInfo LogLocale { get; set; } = new CultureInfo(2052);

        public OrganizationInfo CurrentOrganizationInfo { get; set; } = new OrganizationInfo();

        public bool IsMultiOrg { get; set; }

        public DataBaseCategory DatabaseCategory { get; set; }

        public string TenantId { get; set; }

        public string ContextId { get; set; }

        public string UserToken { get; set; }

        public string KDPassportId { get; set; }

        public string Salt { get; set; }

        public string Gsid { get; set; }

        // The global data centre id.
        public string GDCID { get; set; }

        public string UserPhone { get; set; }

        public string UserEmail { get; set; }

        public ClientType ClientType { get; set; }

        public ClientInfo ClientInfo { get; set; }

        public string IpAddress { get; set; }

        public string ComputerName { get; set; }

        public string GateWayIp { get; set; }

        public CultureInfo Region { get; set; } = new CultureInfo(2052);

        public CultureInfo DefaultLocale { get; set; } = new CultureInfo(2052);

        public List<int> UseLanguageIds { get; set; } = new List<int> { 2052 };

        public List<int> SysLanguageIds { get; set; } = new List<int> { 2052 };

        public List<LanguageInfo> UseLanguages { get; set; } = new List<LanguageInfo> { new LanguageInfo(2052, "zh-CN") };

        public List<LanguageInfo> SysLanguages { get; set; } = new List<LanguageInfo> { new LanguageInfo(2052, "zh-CN") };

        public KDTimeZone SystemTimeZone { get; set; }

        public KDTimeZone CurrentUserTimeZone { get; set; }

        public bool StandardEdition { get; set; }

        public WebType ServiceType { get; set; }

        public string CustomName { get; set; }

        public LightAppContext LightApp { get; set; }

        public Kingdee.BOS.Core.Objects.WeiXin.WeiXinUserMapping WXApp { get; set; }

        public Context LogDBContext { get; set; }

        public Thread CurrentThread
        {
            get { return Thread.CurrentThread; }
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public string GetAreaCacheKey()
        {
            return this.DBId;
        }

        public string GetDBCacheKey()
        {
            return this.DBId;
        }

        public Context GetQueryDBContext()
        {
            return this;
        }

        public bool IsStandardEdition()
        {
            return this.StandardEdition;
        }
    }
}

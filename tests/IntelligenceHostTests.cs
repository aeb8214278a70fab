using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Cache;
using Newtonsoft.Json.Linq;
using Xunit;

// The intelligence-service and visual-identity host addresses read from their system parameter (IIntelligenceDataService,
// IVisualIdentityService), as the host resolves and calls them.
public class IntelligenceHostTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void TheStoredAddressesAreReadAndTheVisualIdentityOneLosesItsTrailingSlash()
    {
        // Parameters are cached per process: a read before the row was stored must not hide it.
        KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey()).ClearRegion();
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BAS_IntelligenceDataSystemParam';"
            + " INSERT INTO T_BAS_SYSPARAMETER (FPARAMETEROBJID, FORGID, FACCTBOOKID, FACCTPOLICYID, FPARAMETERS) VALUES ('BAS_IntelligenceDataSystemParam', 0, 0, 0,"
            + " '<BAS_IntelligenceDataSystemParam><FIntelligenceUrl>http://127.0.0.1:9/ids</FIntelligenceUrl><FVisualIdentityUrl>http://127.0.0.1:9/vi/</FVisualIdentityUrl></BAS_IntelligenceDataSystemParam>')");
        // Parameters are read through the system-parameter cache, which an earlier run may have filled.
        KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey()).ClearRegion();
        Assert.Equal("http://127.0.0.1:9/vi", (string)Program.Call("IVisualIdentityService", "GetServiceHostUrl", new JArray()));
        Assert.Equal("http://127.0.0.1:9/ids", (string)Program.Call("IIntelligenceDataService", "GetServiceHostUrl", new JArray()));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BAS_IntelligenceDataSystemParam'");
        KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey()).ClearRegion();
    }
}

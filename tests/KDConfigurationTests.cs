using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Cache;
using Newtonsoft.Json.Linq;
using Xunit;

// IKDConfigurationService reading the platform's system parameters (BOS_PlatformConfig) through ISystemParameterService and the form's metadata.
public class KDConfigurationTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void TheStoredWhitelistEndsWithPackagesAndTheBatchFlexSwitchIsReadFromItsThreeStates()
    {
        // Parameters are cached per process: a read before the row was stored must not hide it.
        KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey()).ClearRegion();
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_PlatformConfig';"
            + " INSERT INTO T_BAS_SYSPARAMETER (FPARAMETEROBJID, FORGID, FACCTBOOKID, FACCTPOLICYID, FPARAMETERS) VALUES ('BOS_PlatformConfig', 0, 0, 0,"
            + " '<BOS_PlatformConfig><UploadWhiteList>pdf,zip,</UploadWhiteList><IsEnableBatchControlFlex>2</IsEnableBatchControlFlex></BOS_PlatformConfig>')");
        // Parameters are read through the system-parameter cache, which an earlier run may have filled.
        KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey()).ClearRegion();
        Assert.Equal("pdf,zip,package", (string)Program.Call("IKDConfigurationService", "GetUploadWhiteList", new JArray()));
        Assert.True((bool)Program.Call("IKDConfigurationService", "GetIsEnableBatchControlFlex", new JArray()));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_PlatformConfig'");
        KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey()).ClearRegion();
    }
}

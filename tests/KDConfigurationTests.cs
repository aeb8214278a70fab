using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IKDConfigurationService reading the platform's system parameters (BOS_PlatformConfig) through ISystemParameterService and the form's metadata.
public class KDConfigurationTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void TheStoredWhitelistEndsWithPackagesAndTheBatchFlexSwitchIsReadFromItsThreeStates()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_PlatformConfig';"
            + " INSERT INTO T_BAS_SYSPARAMETER (FPARAMETEROBJID, FORGID, FACCTBOOKID, FACCTPOLICYID, FPARAMETERS) VALUES ('BOS_PlatformConfig', 0, 0, 0,"
            + " '<BOS_PlatformConfig><UploadWhiteList>pdf,zip,</UploadWhiteList><IsEnableBatchControlFlex>2</IsEnableBatchControlFlex></BOS_PlatformConfig>')");
        Assert.Equal("pdf,zip,package", (string)Program.Call("IKDConfigurationService", "GetUploadWhiteList", new JArray()));
        Assert.True((bool)Program.Call("IKDConfigurationService", "GetIsEnableBatchControlFlex", new JArray()));
    }
}

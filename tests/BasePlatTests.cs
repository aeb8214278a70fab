using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// IBasePlatService: the platform settings a client asks for at start, as the host resolves and calls it.
public class BasePlatTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void WithoutStoredSettingsTheDefaultsComeBackAndTheUsersOwnSwitchDecidesPersonalisation()
    {
        var settings = (BasePlatSystemParamInfo)Program.Call("IBasePlatService", "GetBasePlatSysParam", new JArray());
        Assert.False(settings.IsStartOnlyAdminLogin);
        Assert.Equal(UserDefaultPic.Without, settings.FUserPicType);
        new UserParameterService().Save(ctx, "CommunityPersonalIntro", ctx.UserId, "false", "CommunityPersonalIntro", false);
        Assert.True((bool)Program.Call("IBasePlatService", "IsGetIndividuation", new JArray()));
        new UserParameterService().Save(ctx, "CommunityPersonalIntro", ctx.UserId, "true", "CommunityPersonalIntro", false);
        Assert.False((bool)Program.Call("IBasePlatService", "IsGetIndividuation", new JArray()));
    }

    [Fact]
    public void TheAdminOnlySwitchIsSavedThroughItsFormAndStopsAtTheLicence()
    {
        var result = (ResultInfo)Program.Call("IBasePlatService", "SetOnlyAdminLogin", new JArray(true));
        Assert.False(result.Successful);
        Assert.Contains("licence", result.Message);
    }
}

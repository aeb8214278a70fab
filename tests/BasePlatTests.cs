using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Cache;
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
    public void TheAdminOnlySwitchIsStoredThroughItsParameterFormBehindTheLicence()
    {
        IKCacheManager cache = KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey());
        try
        {
            Licence.Behind(ctx, "BD_BasePlatform", "Save", () => Assert.Contains("licence", ((ResultInfo)Program.Call("IBasePlatService", "SetOnlyAdminLogin", new JArray(true))).Message),
                new SysParaSave(ctx) { ParameterObjId = "BD_BasePlatform" });
            Assert.True(((BasePlatSystemParamInfo)Program.Call("IBasePlatService", "GetBasePlatSysParam", new JArray())).IsStartOnlyAdminLogin);
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BD_BasePlatform'");
            cache.ClearRegion();
        }
    }
}

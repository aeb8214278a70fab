using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// ILightAnalysisService's boards published to users and roles and their versions, as the host resolves and calls it.
public class LightAnalysisTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void BoardsComeFromTheUserAndItsRolesAndVersionsDefaultToOne()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_QING_PERMPUBLISH WHERE FPUBLISHID LIKE 't81%'; DELETE FROM T_SEC_USERORG WHERE FUSERID = 8101;"
            + " DELETE FROM T_SEC_USERROLEMAP WHERE FENTRYID = 81012; DELETE FROM T_BAS_BOARDMANAGER WHERE FID IN (8111, 8112);"
            + " INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (81011, 8101, 1);"
            + " INSERT INTO T_SEC_USERROLEMAP (FENTRYID, FENTITYID, FROLEID) VALUES (81012, 81011, 8105);"
            + " INSERT INTO T_QING_PERMPUBLISH (FPUBLISHID, FVIEWERID, FTYPE) VALUES ('t81a', 8101, 0), ('t81b', 8105, 1), ('t81c', 8105, 0), ('t81d', 8199, 0);"
            + " INSERT INTO T_BAS_BOARDMANAGER (FID, FVERNO) VALUES (8111, '3'), (8112, ' ')");
        var boards = (List<string>)Program.Call("ILightAnalysisService", "GetQingBoardByUserId", new JArray(8101));
        boards.Sort();
        Assert.Equal(new List<string> { "t81a", "t81b" }, boards);
        Assert.True((bool)Program.Call("ILightAnalysisService", "QingBoardVerVaild", new JArray("3", "8111")));
        Assert.False((bool)Program.Call("ILightAnalysisService", "QingBoardVerVaild", new JArray("1", "8111")));
        Assert.True((bool)Program.Call("ILightAnalysisService", "QingBoardVerVaild", new JArray(null, "8112")));
        Assert.True((bool)Program.Call("ILightAnalysisService", "QingBoardVerVaild", new JArray("1", "8119")));
    }

    [Fact]
    public void TheStoredSettingsMakeTheConfigAndNewHostsAreStoredOverThemBehindTheLicence()
    {
        IKCacheManager cache = KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey());
        cache.ClearRegion();
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BAS_LightAnalyzeTest';"
            + " INSERT INTO T_BAS_SYSPARAMETER (FPARAMETEROBJID, FORGID, FACCTBOOKID, FACCTPOLICYID, FPARAMETERS) VALUES ('BAS_LightAnalyzeTest', 0, 0, 0,"
            + " '<BAS_LightAnalyzeTest><FUrl>http://127.0.0.1:9/qing</FUrl><FDataQingUrl>http://127.0.0.1:9/data</FDataQingUrl></BAS_LightAnalyzeTest>')");
        try
        {
            var config = (DynamicObject)Program.Call("ILightAnalysisService", "GetQingConfig", new JArray());
            Assert.Equal("http://127.0.0.1:9/qing", config["FUrl"]);
            Assert.Equal("http://127.0.0.1:9/data", (string)Program.Call("ILightAnalysisService", "GetQingDataUrl", new JArray()));
            Licence.Behind(ctx, "BAS_LightAnalyzeTest", "Save", () => Assert.Contains("licence", Assert.ThrowsAny<System.Exception>(() => Program.Call("ILightAnalysisService", "SaveQingHostUrl",
                new JArray("http://127.0.0.1:8/q", "https://127.0.0.1:8/q"))).InnerException.Message), new Kingdee.BOS.App.Core.SysParaSave(ctx) { ParameterObjId = "BAS_LightAnalyzeTest" });
            config = (DynamicObject)Program.Call("ILightAnalysisService", "GetQingConfig", new JArray());
            Assert.Equal("http://127.0.0.1:8/q https://127.0.0.1:8/q http://127.0.0.1:9/data", config["FUrl"] + " " + config["FUrlHttps"] + " " + config["FDataQingUrl"]);
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BAS_LightAnalyzeTest'");
            cache.ClearRegion();
        }
    }

    [Fact]
    public void TheUsersTokenIsHeldInTheServersCacheUnderTheGuidReturned()
    {
        string key = (string)Program.Call("ILightAnalysisService", "GetUserTokenMap", new JArray());
        System.Guid.Parse(key);
        Assert.False(new Kingdee.BOS.ServiceFacade.KDServiceFx.GlobalCacheManager().TryAdd(key, "other"));
    }
}

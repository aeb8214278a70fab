using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.DataEntity.KDH5Card;
using Newtonsoft.Json.Linq;
using Xunit;

// IMainConsoleServer's menu checks and H5 cards, and the card-cache schedule, as the host resolves and calls them (the layout forms of db/31_consoleforms.sql).
public class MainConsoleCardTests
{
    private readonly Context ctx = Program.Start();

    private static JToken Call(string method, string args)
    {
        return JToken.FromObject(Program.Call("IMainConsoleServer", method, JArray.Parse(args)));
    }

    [Fact]
    public void TreeNodesKeepOnlyTheMenusOfTheUsersTypeAndASiteWithoutPermissionsAllowsAFunction()
    {
        var nodes = Call("GetSystemTreeNodes", "[[{id:'Top60',text:'a',children:[{id:'x68',children:[]}]}],{}]");
        Assert.Empty(nodes.Single(n => (string)n["id"] == "Top60")["children"]);
        Assert.True((bool)Call("IsSiteAuthorisedDetailFunc", "['s68','d68']"));
    }

    [Fact]
    public void ASitesPermissionPlanAllowsOnlyTheScreensItGrants()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_SUBSYSTEM WHERE FID = 's68s'; DELETE FROM T_META_CONSOLESUBFUNC WHERE FSUBFUNCID = 's68f'; DELETE FROM T_META_CONSOLEDETAIL WHERE FSUBFUNCID = 's68f';"
            + " DELETE FROM T_SEC_SITEPERMISSION WHERE FID = 's68p'; DELETE FROM T_SEC_SITEPERMISSIONDETAIL WHERE FID = 's68p';"
            + " INSERT INTO T_META_SUBSYSTEM (FID, FTOPCLASSID) VALUES ('s68s', 's68t'); INSERT INTO T_META_CONSOLESUBFUNC (FSUBFUNCID, FSUBSYSTEMID) VALUES ('s68f', 's68s');"
            + " INSERT INTO T_META_CONSOLEDETAIL (FDETAILFUNCID, FSUBFUNCID, FSUBSYSTEMID) VALUES ('s68a', 's68f', 's68s'), ('s68b', 's68f', 's68s');"
            + " INSERT INTO T_SEC_SITEPERMISSION (FID, FSITEID, FPERMISSIONSTATUS) VALUES ('s68p', 'site68', 1);"
            + " INSERT INTO T_SEC_SITEPERMISSIONDETAIL (FENTRYID, FID, FTYPE, FTOPCLASSID, FDETAILFUNCID) VALUES ('s68d', 's68p', 4, 's68t', 's68a')");
        Assert.True((bool)Call("IsSiteAuthorisedDetailFunc", "['site68','s68a']"));
        Assert.False((bool)Call("IsSiteAuthorisedDetailFunc", "['site68','s68b']"));
    }

    [Fact]
    public void AUserWithoutAPersonalLayoutHasNoLayoutIdAndTheDefaultColumns()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_H5USERLAYOUT WHERE FUSERID = @U", new System.Collections.Generic.List<SqlParam> { new SqlParam("@U", KDDbType.Int64, ctx.UserId) });
        Assert.Equal(0L, (long)Call("GetHtml5CardLayoutDataID", "[]"));
        Assert.Equal(4, (int)Call("GetH5CardLayoutAllowDisplayCols", "[]"));
        Assert.Empty(Call("GetHtml5BaseCardList", "[]"));
    }

    [Fact]
    public void TheDefaultLayoutIsCopiedToAPersonalOneAtItsFirstEditWhichLaterEditsChangeInPlace()
    {
        string personal = "SELECT FID FROM T_BAS_H5USERLAYOUT WHERE FID = 0 OR (FUSERID = " + ctx.UserId + " AND FLAYOUTTYPE = 0)";
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_CARDDETAIL WHERE FENTRYID IN (SELECT FENTRYID FROM T_BAS_BUSINESSGROUP WHERE FID IN (" + personal + "));"
            + " DELETE FROM T_BAS_BUSINESSGROUP WHERE FID IN (" + personal + "); DELETE FROM T_BAS_H5USERLAYOUT WHERE FID IN (" + personal + ");"
            + " INSERT INTO T_BAS_H5USERLAYOUT (FID, FUSERID, FLAYOUTTYPE, FLAYOUTNO) VALUES (0, 0, 1, 'default');"
            + " INSERT INTO T_BAS_BUSINESSGROUP (FENTRYID, FID, FSEQ) VALUES (7101, 0, 1);"
            + " INSERT INTO T_BAS_CARDDETAIL (FDETAILID, FENTRYID, FSEQ, FCARDTYPE, FPARAMETER) VALUES (7111, 7101, 1, 'BOS_H5ComFunsCard', 'p1'), (7112, 7101, 2, 'BOS_H5InfoCard', 'p2')");
        var copied = Call("UpdateH5CardSetting", "[7111,'p71',0]");
        Assert.True((bool)copied["return"]);
        int newId = (int)copied["newCardId"];
        Assert.NotEqual(7111, newId);
        var cards = Call("GetUserHtml5LayoutCardList", "[" + ctx.UserId + "]");
        Assert.Equal(new[] { "p2", "p71" }, cards.Select(c => (string)c["StrParameter"]).OrderBy(p => p));
        Assert.Equal("0", (string)cards.Single(c => (int)c["Carid"] == newId)["LayoutType"]);

        Assert.True((bool)Call("UpdateH5CardSetting", "[" + newId + ",'p71b',0]")["return"]);
        Assert.False((bool)Call("UpdateH5CardSetting", "[7112,'x',0]")["return"]);
        Assert.Equal("p71b", DBUtils.ExecuteScalar<string>(ctx, "SELECT FPARAMETER FROM T_BAS_CARDDETAIL WHERE FDETAILID = " + newId, null));
    }

    [Fact]
    public void TheUsersLayoutSolutionsAreItsOwnAndThoseSharedWithItTheNewestFirst()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_H5CARDLAYOUTSOLUTION_L WHERE FID BETWEEN 7201 AND 7204; DELETE FROM T_BAS_H5CARDLAYOUTSOLUTIONUSER WHERE FID BETWEEN 7201 AND 7204;"
            + " DELETE FROM T_BAS_H5CARDLAYOUTSOLUTION WHERE FID BETWEEN 7201 AND 7204;"
            + " INSERT INTO T_BAS_H5CARDLAYOUTSOLUTION (FID, FCREATEUSERID, FISSTDCONSOLE, FFORBIDSTATUS, FCREATEDATE, FMODIFYDATE) VALUES"
            + " (7201, " + ctx.UserId + ", '0', 'A', now() - interval '2 day', now() - interval '1 day'), (7202, 99, '0', 'A', now() - interval '2 day', now()),"
            + " (7203, 99, '0', 'A', now(), now()), (7204, " + ctx.UserId + ", '0', 'B', now(), now());"
            + " INSERT INTO T_BAS_H5CARDLAYOUTSOLUTION_L (FPKID, FID, FLOCALEID, FLAYOUTNAME) VALUES (7201, 7201, 2052, 's1'), (7202, 7202, 2052, 's2'), (7203, 7203, 2052, 's3'), (7204, 7204, 2052, 's4');"
            + " INSERT INTO T_BAS_H5CARDLAYOUTSOLUTIONUSER (FENTRYID, FID, FUSERID) VALUES (7202, 7202, " + ctx.UserId + ")");
        var solutions = (System.Collections.IDictionary)Program.Call("IMainConsoleServer", "GetCurrentUserLayoutSolution", JArray.Parse("[null]"));
        Assert.Equal(new[] { 7202L, 7201L }, ((System.Collections.Generic.List<H5LayoutSolution>)solutions["return"]).Select(x => x.SoultionID));
        Assert.Equal(new[] { "s2", "s1" }, ((System.Collections.Generic.List<H5LayoutSolution>)solutions["return"]).Select(x => x.WorkName));
    }

    [Fact]
    public void ARenameClashingInOneLocaleRenamesTheSolutionInNone()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_H5CARDLAYOUTSOLUTION_L WHERE FID IN (7291, 7292);"
            + " INSERT INTO T_BAS_H5CARDLAYOUTSOLUTION_L (FPKID, FID, FLOCALEID, FLAYOUTNAME) VALUES (72911, 7291, 2052, '旧名'), (72912, 7291, 1033, 'Old'), (72921, 7292, 2052, '已有')");
        Assert.Contains("已有", (string)Program.Call("IMainConsoleServer", "UpdateLayoutSolutionName", JArray.Parse("[{'1033':'New','2052':'已有'},7291]")));
        Assert.Equal("Old", DBUtils.ExecuteScalar<string>(ctx, "SELECT FLAYOUTNAME FROM T_BAS_H5CARDLAYOUTSOLUTION_L WHERE FID = 7291 AND FLOCALEID = 1033", null));
    }

    [Fact]
    public void ASmartCardsCacheIsOnlyRefreshedWhileAnEnabledCardUsesItsParameter()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_H5LAYOUTCARDINFO WHERE FID = 7301; DELETE FROM T_BAS_H5LAYOUTCARDTYPE WHERE FID = 't73';"
            + " INSERT INTO T_BAS_H5LAYOUTCARDTYPE (FID, FCARDOBJECT) VALUES ('t73', 'BAS_H5SMARTDATAVIEWCARD');"
            + " INSERT INTO T_BAS_H5LAYOUTCARDINFO (FID, FCARDTYPE, FPARAMETER, FFORBIDSTATUS) VALUES (7301, 't73', 'p73', 'A')");
        Assert.False((bool)Call("VaildH5CardLayoutDataCache", "[{Fid:1,ObjectType:'BAS_H5SMARTDATAVIEWCARD',ExtandParameter:'p73'}]")["IngoreUpdate"]);
        var unused = Call("VaildH5CardLayoutDataCache", "[{Fid:1,ObjectType:'BAS_H5SMARTDATAVIEWCARD',ExtandParameter:'q73'}]");
        Assert.True((bool)unused["IngoreUpdate"]);
        Assert.Equal("扩展参数[q73]无有效卡片使用", (string)unused["Remarks"]);
    }

    [Fact]
    public void TheCardCacheScheduleDropsValuesOlderThanADay()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_CARDCACHEDATA WHERE FID IN (7601, 7602);"
            + " INSERT INTO T_BAS_CARDCACHEDATA (FID, FCARDID, FLASTUPDATETIME) VALUES (7601, 76, now() - interval '2 day'), (7602, 76, now())");
        Program.Call("AutoCardCacheData", "Run", JArray.Parse("[{Id:'s76'}]"));
        Assert.Equal(7602, DBUtils.ExecuteScalar<int>(ctx, "SELECT FID FROM T_BAS_CARDCACHEDATA WHERE FCARDID = 76", 0));
    }

    [Fact]
    public void LayoutCardCachesOfActiveCreatorsAskTheUnreachableManagementSiteWhoIsOnline()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_H5CARDLAYOUTDATACACHE; DELETE FROM T_SEC_USER WHERE FUSERID IN (7701, 7702);"
            + " INSERT INTO T_SEC_USER (FUSERID, FNAME, FFORBIDSTATUS) VALUES (7701, 'u77a', 'A'), (7702, 'u77b', 'B');"
            + " INSERT INTO T_BAS_H5CARDLAYOUTDATACACHE (FID, FCREATORID, FCREATEDATE, FUPDATETIME, FOBJECTTYPE) VALUES"
            + " (7701, 7701, now(), now(), 'BOS_H5X'), (7702, 7702, now() - interval '1 day', now() - interval '1 day', 'BOS_H5X')");
        Program.Call("LayoutCardDataCacheService", "Run", JArray.Parse("[{Id:'s77'}]"));
        DBUtils.Execute(ctx, "UPDATE T_BAS_H5CARDLAYOUTDATACACHE SET FCREATEDATE = now() - interval '1 day', FUPDATETIME = now() - interval '1 day' WHERE FID = 7701");
        var e = Assert.Throws<System.Reflection.TargetInvocationException>(() => Program.Call("LayoutCardDataCacheService", "Run", JArray.Parse("[{Id:'s77'}]")));
        Assert.IsType<System.Net.WebException>(e.InnerException);
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_H5CARDLAYOUTDATACACHE");
    }

    [Fact]
    public void TheCloudAppraisalIsNotOfferedWithoutAPassport()
    {
        var shown = Call("VaildShowCloudAppraise", "[false]");
        Assert.False((bool)shown["return"]);
        Assert.False((bool)shown["isInvite"]);
    }
}

using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IMainConsoleServer's menu checks and H5 cards, and the card-cache schedule, as the host resolves and calls them (messages.md 68, 71, 73, 76, 79).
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
    public void AUserWithoutAPersonalLayoutHasNoLayoutIdAndTheDefaultColumns()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_H5USERLAYOUT WHERE FUSERID = @U", new System.Collections.Generic.List<SqlParam> { new SqlParam("@U", KDDbType.Int64, ctx.UserId) });
        Assert.Equal(0L, (long)Call("GetHtml5CardLayoutDataID", "[]"));
        Assert.Equal(4, (int)Call("GetH5CardLayoutAllowDisplayCols", "[]"));
        Assert.Empty(Call("GetHtml5BaseCardList", "[]"));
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
    public void TheCloudAppraisalIsNotOfferedWithoutAPassport()
    {
        var shown = Call("VaildShowCloudAppraise", "[false]");
        Assert.False((bool)shown["return"]);
        Assert.False((bool)shown["isInvite"]);
    }
}

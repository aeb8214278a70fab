using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata;
using Newtonsoft.Json.Linq;
using Xunit;

// IUserOftenFuncGroupService: the user's groups of often used functions, as the host resolves and calls it; IMainConsoleServer: function
// cards, the console's functions and screens, standard-app to-do cards, cached card values, monitor cards and privacy consents.
public class MainConsoleTests
{
    private readonly Context ctx = Program.Start();

    private void Groups()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FUNCTIONGROUP_L WHERE FID BETWEEN 3201 AND 3209; DELETE FROM T_BAS_FUNCTIONGROUP WHERE FID BETWEEN 3201 AND 3209;"
            + " DELETE FROM T_BAS_FUNCTIONGROUP WHERE FCREATORID = " + ctx.UserId + ";"
            + " INSERT INTO T_BAS_FUNCTIONGROUP (FID, FNUMBER, FSEQ, FISDEFAULT, FCREATORID) VALUES"
            + " (3201, 'G1', 2, '1', " + ctx.UserId + "), (3202, 'G2', 1, '0', " + ctx.UserId + "), (3203, 'G3', 3, '1', " + ctx.UserId + "), (3204, 'G4', 0, '1', 3299);"
            + " INSERT INTO T_BAS_FUNCTIONGROUP_L (FID, FLOCALEID, FNAME) VALUES (3201, 2052, '常用'), (3202, 2052, '财务'), (3202, 1033, 'Finance')");
    }

    [Fact]
    public void TreesListTheUsersGroupsBySequenceAndMarkTheDefaults()
    {
        Groups();
        var trees = (List<TreeNode>)Program.Call("IUserOftenFuncGroupService", "GetUserFuncGroupTrees", new JArray());
        Assert.Equal(new[] { "3202", "3201", "3203" }, trees.ConvertAll(n => n.id));
        Assert.Equal("财务", trees[0].text);
        Assert.Equal("常用(默认)", trees[1].Name);
        Assert.Equal("(默认)", trees[2].text);

        var first = (TreeNode)Program.Call("IUserOftenFuncGroupService", "GetUserFuncDefaultGroupNode", new JArray());
        Assert.Equal("G1", first.Number);
    }

    [Fact]
    public void FunctionsMoveBetweenGroupsAndAGroupIsDeletedWithItsNames()
    {
        Groups();
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FUNCTION WHERE FID BETWEEN 3201 AND 3209; INSERT INTO T_BAS_FUNCTION (FID, FFUNCTIONGROUP) VALUES (3201, 3201), (3202, 3201), (3203, 3201)");
        Program.Call("IUserOftenFuncGroupService", "BatchUpdateFunctionGroup", new JArray(new JArray(3201, 3203), 3202));
        Program.Call("IUserOftenFuncGroupService", "BatchUpdateFunctionGroup", new JArray(new JArray(), 3203));
        Assert.Equal("3202,3201,3202", string.Join(",", DBUtils.ExecuteDynamicObject(ctx, "SELECT FFUNCTIONGROUP FROM T_BAS_FUNCTION WHERE FID BETWEEN 3201 AND 3209 ORDER BY FID")
            .Select(o => o["FFUNCTIONGROUP"].ToString())));

        Program.Call("IUserOftenFuncGroupService", "DeleOfenFuncGroup", new JArray(3202));
        Assert.Equal(0L, DBUtils.ExecuteScalar(ctx, "SELECT COUNT(*) FROM T_BAS_FUNCTIONGROUP_L WHERE FID = 3202"));
        Assert.Equal(new[] { "3201", "3203" }, ((List<TreeNode>)Program.Call("IUserOftenFuncGroupService", "GetUserFuncGroupTrees", new JArray())).ConvertAll(n => n.id));
    }

    [Fact]
    public void AFunctionsCardIsSetByItsIdOrByTheUsersSubFunction()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FUNCTION WHERE FID BETWEEN 7001 AND 7009; INSERT INTO T_BAS_FUNCTION (FID, FSUBFUNCID, FCREATORID) VALUES"
            + " (7001, 'SF70', " + ctx.UserId + "), (7002, 'SF70', 7099), (7003, 'SF71', " + ctx.UserId + ")");
        Program.Call("IMainConsoleServer", "UpdateCommonFunctionCardId", new JArray("7003", 5, true));
        Program.Call("IMainConsoleServer", "UpdateCommonFunctionCardId", new JArray("SF70", 6, false));
        Assert.Equal("7001:6 7002:0 7003:5", DBUtils.ExecuteScalar(ctx, "SELECT string_agg(FID || ':' || FCARDID, ' ' ORDER BY FID) FROM T_BAS_FUNCTION WHERE FID BETWEEN 7001 AND 7009"));
    }

    [Fact]
    public void AToDoCardIsCopiedToANodeOnceAndANewStyleCardIsOnlyEnabledAgain()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_STDAPPTODOLISTCARD WHERE FID LIKE 'c74%' OR FNODEID = 'n74';"
            + " INSERT INTO T_BAS_STDAPPTODOLISTCARD (FID, FNODEID, FCARDTYPE, FSEQ, FUSERID, FISNEWSTDCARD, FCARDSTATUS) VALUES"
            + " ('c74a', 'n0', 'todo', 1, -1, '0', '1'), ('c74b', 'n74', 'todo', 1, " + ctx.UserId + ", '1', '0')");
        string copy = (string)Program.Call("IMainConsoleServer", "StdConsoleAddCardFromList", new JArray("c74a", "n74", 3));
        Assert.Equal(1L, DBUtils.ExecuteScalar(ctx, "SELECT COUNT(*) FROM T_BAS_STDAPPTODOLISTCARD WHERE FID = '" + copy + "' AND FNODEID = 'n74' AND FSEQ = 3 AND FCARDTYPE = 'todo'"));
        Assert.Equal("c74b", Program.Call("IMainConsoleServer", "StdConsoleAddCardFromList", new JArray("c74b", "n74", 4)));
        Assert.Equal("1:4", DBUtils.ExecuteScalar(ctx, "SELECT FCARDSTATUS || ':' || FSEQ FROM T_BAS_STDAPPTODOLISTCARD WHERE FID = 'c74b'"));
    }

    [Fact]
    public void MonitorCardsComeInSequenceAndAConsentIsRecordedForTheUser()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_MONITORCARDDETAIL WHERE FID = 7801; DELETE FROM T_BAS_USERPRIVACYSTATICS WHERE FINST_CODE = 'i78';"
            + " INSERT INTO T_BAS_MONITORCARDDETAIL (FID, FENTRYID, FSEQ, FCARDTYPE, FCARDNAME, FPARAMETER) VALUES (7801, 7802, 2, 't2', 'second', 'p2'), (7801, 7803, 1, 't1', 'first', 'p1')");
        var cards = JToken.FromObject(Program.Call("IMainConsoleServer", "GetMyMonitor", new JArray(7801)));
        Assert.Equal(new[] { "first", "second" }, cards.Select(c => (string)c["CardName"]));

        Program.Call("IMainConsoleServer", "InsertDataForUserPrivacyBigDataCollection", new JArray("i78", true));
        Assert.Equal(ctx.UserId + ":1:" + ctx.DBId, DBUtils.ExecuteScalar(ctx, "SELECT FUSERID || ':' || FISAGREE || ':' || FDBID FROM T_BAS_USERPRIVACYSTATICS WHERE FINST_CODE = 'i78'"));
    }

    [Fact]
    public void ASubsystemListsItsFunctionsAndTheirEnabledScreensInTheUsersLocale()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_CONSOLEDETAIL_L WHERE FPKID LIKE 'T66%'; DELETE FROM T_META_CONSOLEDETAIL WHERE FDETAILFUNCID LIKE 'T66%'; DELETE FROM T_META_CONSOLESUBFUNC_L WHERE FPKID LIKE 'T66%';"
            + " DELETE FROM T_META_CONSOLESUBFUNC WHERE FSUBFUNCID LIKE 'T66%'; DELETE FROM T_META_SUBSYSTEM WHERE FID = 'T66S';"
            + " INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID) VALUES ('T66_OBJ', 100) ON CONFLICT DO NOTHING;"
            + " INSERT INTO T_META_SUBSYSTEM (FID, FSHOWFORMID) VALUES ('T66S', 'T66_SHOW'); INSERT INTO T_META_CONSOLESUBFUNC (FSUBFUNCID, FSUBSYSTEMID, FSEQ) VALUES ('T66F', 'T66S', 1);"
            + " INSERT INTO T_META_CONSOLESUBFUNC_L (FPKID, FSUBFUNCID, FLOCALEID, FNAME) VALUES ('T66F', 'T66F', 2052, '功能');"
            + " INSERT INTO T_META_CONSOLEDETAIL (FDETAILFUNCID, FSUBFUNCID, FOBJECTID, FSEQ, FSTATUS) VALUES ('T66D', 'T66F', 'T66_OBJ', 2, '1'), ('T66X', 'T66F', 'T66_OBJ', 3, '0');"
            + " INSERT INTO T_META_CONSOLEDETAIL_L (FPKID, FDETAILFUNCID, FLOCALEID, FNAME) VALUES ('T66D', 'T66D', 2052, '界面'), ('T66X', 'T66X', 2052, '停用')");
        var tree = (System.Data.DataTable)Program.Call("IMainConsoleServer", "GetSystemSubFuncAndDetail", new JArray("T66S"));
        Assert.Equal(new[] { "T66F:0", "T66D:T66F" }, tree.Rows.Cast<System.Data.DataRow>().Select(r => r["fid"] + ":" + r["fnodeparent"]));
        Assert.Equal("T66_SHOW", Program.Call("IMainConsoleServer", "GetSubSystemMenuIfo", new JArray("T66S")));
        Assert.Equal("界面", Program.Call("IMainConsoleServer", "GetNameByDetailFuncId", new JArray("T66D")));
    }

    [Fact]
    public void ACardsCachedValueIsWrittenUpdatedAndReadForTheUserUntilMidnight()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_CARDCACHEDATA WHERE FCARDID = 75");
        JObject Card(string operation, string value) => new JObject { ["OperateType"] = operation, ["CardId"] = 75, ["FormId"] = "BOS_H5DataViewCard", ["SchemaId"] = "s75", ["ValueObject"] = value };
        Program.Call("IMainConsoleServer", "CardCacheData", new JArray(Card("insert", "v1")));
        Program.Call("IMainConsoleServer", "CardCacheData", new JArray(Card("update", "v2")));
        Assert.Equal("v2", (string)JToken.FromObject(Program.Call("IMainConsoleServer", "CardCacheData", new JArray(Card("read", null))))["ValueObject"]);
        DBUtils.Execute(ctx, "UPDATE T_BAS_CARDCACHEDATA SET FLASTUPDATETIME = now() - interval '2 day' WHERE FCARDID = 75");
        Assert.Equal("", (string)JToken.FromObject(Program.Call("IMainConsoleServer", "CardCacheData", new JArray(Card("read", null))))["ValueObject"]);
    }
}

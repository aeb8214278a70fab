using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata;
using Newtonsoft.Json.Linq;
using Xunit;

// IUserOftenFuncGroupService: the user's groups of often used functions, as the host resolves and calls it.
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
}

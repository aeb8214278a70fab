using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata;
using Newtonsoft.Json.Linq;
using Xunit;

// IListDataServices.GetGroupNodes: a group table read into a tree for a list, as the host resolves and calls it.
public class ListGroupNodeTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void GroupsOfOneGroupIdNestUnderTheirParentsAndOnlyParentsKeepTheirStyle()
    {
        DBUtils.Execute(ctx, "DROP TABLE IF EXISTS T88_GRP; DROP TABLE IF EXISTS T88_GRP_L;"
            + " CREATE TABLE T88_GRP (FID int PRIMARY KEY, FPARENTID varchar(20), FNUMBER varchar(20), FGROUPID varchar(20));"
            + " CREATE TABLE T88_GRP_L (FID int, FLOCALEID int, FNAME varchar(50));"
            + " INSERT INTO T88_GRP VALUES (1, '0', 'G1', '88'), (2, '1', 'G2', '88'), (3, '1', 'G3', '88'), (4, '0', 'G4', '89');"
            + " INSERT INTO T88_GRP_L VALUES (1, " + ctx.UserLocale.LCID + ", 'root'), (2, " + ctx.UserLocale.LCID + ", 'a'), (3, " + ctx.UserLocale.LCID + ", 'b')");
        var roots = (List<TreeNode>)Program.Call("IListDataServices", "GetGroupNodes", new JArray("88", "T88_GRP", "1=1"));
        TreeNode root = Assert.Single(roots);
        Assert.Equal("G1(root)", root.text);
        Assert.Equal("parentnode", root.cls);
        Assert.Equal(new[] { "2", "3" }, root.children.ConvertAll(n => n.id).ToArray());
        Assert.Equal("", root.children[0].cls);
        DBUtils.Execute(ctx, "DROP TABLE T88_GRP; DROP TABLE T88_GRP_L");
    }
}

using System.Data;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IUserOftenFuncService's cloud-app shortcuts and the free positions among a user's favourites, as the host resolves and calls it.
public class UserOftenFuncTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void CloudAppsOfATypeAreListedRenamedAndDeleted()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_CLOUDAPPITEM WHERE FID BETWEEN 8301 AND 8309; DELETE FROM T_BAS_CLOUDAPPITEM_L WHERE FID BETWEEN 8301 AND 8309;"
            + " INSERT INTO T_BAS_CLOUDAPPITEM (FID, FSEQ, FAPPPATH, FCLOUDTYPE, FCREATORID) VALUES (8301, 2, '/a', '1', " + ctx.UserId + "),"
            + " (8302, 1, '/b', '1', " + ctx.UserId + "), (8303, 1, '/c', '2', " + ctx.UserId + ");"
            + " INSERT INTO T_BAS_CLOUDAPPITEM_L (FID, FLOCALEID, FNAME) VALUES (8301, " + ctx.UserLocale.LCID + ", 'A'), (8302, " + ctx.UserLocale.LCID + ", 'B'),"
            + " (8303, " + ctx.UserLocale.LCID + ", 'C')");
        var apps = (DataTable)Program.Call("IUserOftenFuncService", "GetCurrentCloudAppList", new JArray("1"));
        Assert.Equal(new object[] { "B", "A" }, new[] { apps.Rows[0]["FNAME"], apps.Rows[1]["FNAME"] });
        Assert.Equal(3, (int)Program.Call("IUserOftenFuncService", "GetMinUnUsedSeqForCloud", new JArray("1")));
        Program.Call("IUserOftenFuncService", "EditCloudApp", new JArray("A2", "/a2", "8301"));
        Program.Call("IUserOftenFuncService", "DeleteCloudApp", new JArray { new JArray(8302) });
        apps = (DataTable)Program.Call("IUserOftenFuncService", "GetCurrentCloudAppList", new JArray("1"));
        Assert.Equal(1, apps.Rows.Count);
        Assert.Equal("A2", apps.Rows[0]["FNAME"]);
        Assert.Equal("/a2", apps.Rows[0]["FAPPPATH"]);
        Assert.Equal(1, (int)Program.Call("IUserOftenFuncService", "GetMinUnUsedSeqForCloud", new JArray("1")));
    }

    [Fact]
    public void TheFirstFreeFavouritePositionFollowsTheUsedOnes()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FUNCTION WHERE FCREATORID = " + ctx.UserId);
        Assert.Equal(1, (int)Program.Call("IUserOftenFuncService", "GetMinUnUsedSeq", new JArray()));
        DBUtils.Execute(ctx, "INSERT INTO T_BAS_FUNCTION (FID, FSEQ, FCREATORID, FSUBFUNCID) VALUES (8311, 1, " + ctx.UserId + ", 't83a'), (8312, 2, " + ctx.UserId + ", 't83b'), (8313, 4, " + ctx.UserId + ", 't83c')");
        Assert.Equal(3, (int)Program.Call("IUserOftenFuncService", "GetMinUnUsedSeq", new JArray()));
        Program.Call("IUserOftenFuncService", "DeleteCurUserOftenByDetailFucId", new JArray("t83a','t83b"));
        Assert.Equal(8313, DBUtils.ExecuteScalar<int>(ctx, "SELECT SUM(FID) FROM T_BAS_FUNCTION WHERE FID BETWEEN 8311 AND 8313", 0));
    }

    [Fact]
    public void ANewFavouriteIsSavedFromItsConsoleFunctionAtTheGivenPosition()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FUNCTION WHERE FSUBFUNCID = 't83det'; DELETE FROM T_META_CONSOLEDETAIL WHERE FDETAILFUNCID = 't83det'; DELETE FROM T_META_CONSOLEDETAIL_L WHERE FDETAILFUNCID = 't83det';"
            + " INSERT INTO T_META_CONSOLEDETAIL (FDETAILFUNCID, FNUMBER, FTHUMB) VALUES ('t83det', 'T83', 'T8');"
            + " INSERT INTO T_META_CONSOLEDETAIL_L (FPKID, FDETAILFUNCID, FLOCALEID, FNAME) VALUES ('t83l', 't83det', " + ctx.UserLocale.LCID + ", '收藏')");
        Assert.Null(Program.Call("IUserOftenFuncService", "NewOftenFunc", new JArray("t83none", 5)));
        var func = (Kingdee.BOS.Core.Metadata.SystemElement.OftenFuncDetail)Program.Call("IUserOftenFuncService", "NewOftenFunc", new JArray("t83det", 5));
        Assert.Equal("T83|T8|5|t83det", func.Number + "|" + func.ThumbnailName + "|" + func.Seq + "|" + func.DetailFunc);
        Assert.Equal("收藏", DBUtils.ExecuteScalar<string>(ctx, "SELECT l.FNAME FROM T_BAS_FUNCTION f JOIN T_BAS_FUNCTION_L l ON l.FID = f.FID WHERE f.FSUBFUNCID = 't83det' AND f.FSEQ = 5 AND f.FCREATORID = " + ctx.UserId, null));
    }
}

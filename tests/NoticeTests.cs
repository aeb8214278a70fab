using System;
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Cloud;
using Newtonsoft.Json.Linq;
using Xunit;

// IImprotantNoticeService: important notices, new functions and announcements of the main console.
public class NoticeTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void PublishingSetsStatusAndDateAndWithdrawingClearsThem()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_IMPORTANTNOTICE WHERE FID LIKE 't2-%';"
            + " INSERT INTO T_BAS_IMPORTANTNOTICE (FID, FTITLE) VALUES ('t2-n1', 'a'), ('t2-n2', 'b'), ('t2-n3', 'c')");
        Assert.Equal(2, Program.Call("IImprotantNoticeService", "SetPublishStatus", new JArray { 1, "'t2-n1', ,'t2-n2'" }));
        Assert.Equal(2L, DBUtils.ExecuteScalar<long>(ctx, "SELECT count(1) FROM T_BAS_IMPORTANTNOTICE WHERE FID LIKE 't2-%' AND FPUBLISHSTATUS = 1 AND FPUBLISHDATE IS NOT NULL"));
        Assert.Equal(1, Program.Call("IImprotantNoticeService", "SetPublishStatus", new JArray { 0, "t2-n2" }));
        Assert.Equal(0L, DBUtils.ExecuteScalar<long>(ctx, "SELECT count(1) FROM T_BAS_IMPORTANTNOTICE WHERE FID = 't2-n2' AND (FPUBLISHSTATUS <> 0 OR FPUBLISHDATE IS NOT NULL)"));
        Assert.Equal(-1, Program.Call("IImprotantNoticeService", "SetPublishStatus", new JArray { 1, " , " }));
        Assert.Equal(-1, Program.Call("IImprotantNoticeService", "SetPublishStatus", new JArray { 2, "t2-n3" }));
    }

    [Fact]
    public void CurrentNoticesArePublishedOnesOfTheUserLocaleOrNoneNewestFirst()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_IMPORTANTNOTICE WHERE FID LIKE 't2-%';"
            + " INSERT INTO T_BAS_IMPORTANTNOTICE (FID, FTITLE, FPUBLISHSTATUS, FPUBLISHDATE, FCONTENT, FLOCALEID) VALUES"
            + " ('t2-c1', 'old', 1, '2020-01-01', 'short', 2052), ('t2-c2', 'new', 1, '2099-01-01', '" + new string('x', 40) + "', NULL),"
            + " ('t2-c3', 'draft', 0, NULL, '', 0), ('t2-c4', 'english', 1, '2099-01-02', '', 1033)");
        // On the host's PostgreSQL Context the Oracle branch runs (ROWNUM); the SQL Server form is the one the data layer carries.
        var sqlServer = new Context { DBId = ctx.DBId, UserId = ctx.UserId, UserLocale = ctx.UserLocale, DatabaseType = DatabaseType.SQLServer };
        DataTable table = new ImprotantNoticeService().GetCurrentImportantNoticeList(sqlServer);
        var titles = new List<string>();
        foreach (DataRow row in table.Rows)
        {
            if (Convert.ToString(row["fid"]).StartsWith("t2-")) titles.Add(Convert.ToString(row["ftitle"]));
        }
        Assert.Equal(new[] { "new", "old" }, titles);
        Assert.Equal(30, Convert.ToString(table.Rows[0]["fcontent"]).Length);
    }

    [Fact]
    public void NewFunctionsAndAnnouncementsAreTheUnexpiredOnesOfTheConsoleInTheUserLocale()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_NEWFUNCTION WHERE FID LIKE 't2-%'; DELETE FROM T_BAS_NEWFUNCTION_L WHERE FID LIKE 't2-%';"
            + " DELETE FROM T_BAS_ANNOUNCEMENT WHERE FMAINCONSOLETYPE = 't2'; DELETE FROM T_BAS_ANNOUNCEMENT_L WHERE FID BETWEEN 90241 AND 90249;"
            + " INSERT INTO T_BAS_NEWFUNCTION VALUES ('t2-f1', '2024-05-01', 'BD_X', 'F', 't2', '0'), ('t2-f2', '2024-05-02', 'BD_Y', 'F', 't2', '1'), ('t2-f3', '2024-05-03', 'BD_Z', 'F', 't2', '0');"
            + " INSERT INTO T_BAS_NEWFUNCTION_L (FID, FLOCALEID, FTITLE, FDESC) VALUES ('t2-f1', 2052, '新功能', '说明'), ('t2-f2', 2052, '过期', ''), ('t2-f3', 1033, 'English', '');"
            + " INSERT INTO T_BAS_ANNOUNCEMENT VALUES (90241, '2024-06-01', 't2', '0'), (90242, '2024-06-02', 't2', '1');"
            + " INSERT INTO T_BAS_ANNOUNCEMENT_L (FID, FLOCALEID, FTITLE, FCONTENT) VALUES (90241, 2052, '公告', '内容'), (90242, 2052, '旧公告', '')");
        var funs = (List<NewFunItem>)Program.Call("IImprotantNoticeService", "GetNewFunData", new JArray { "t2" });
        Assert.Single(funs);
        Assert.Equal("新功能", funs[0].Title);
        Assert.Equal("BD_X", funs[0].FuntionId);
        Assert.Equal(new DateTime(2024, 5, 1), funs[0].Date);
        var items = (List<AnnouncementSimpleItem>)Program.Call("IImprotantNoticeService", "GetAnnouncementSimpleItems", new JArray { "t2" });
        Assert.Equal(90241L, Assert.Single(items).Id);
        var detail = (AnnouncementItem)Program.Call("IImprotantNoticeService", "GetAnnouncementDetail", new JArray { 90241 });
        Assert.Equal("内容", detail.Content);
        Assert.Equal(new DateTime(2024, 6, 1), detail.PublishDate);
        Assert.Equal(0L, ((AnnouncementItem)Program.Call("IImprotantNoticeService", "GetAnnouncementDetail", new JArray { 90249 })).Id);
    }
}

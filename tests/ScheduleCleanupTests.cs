using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// The clean-up scheduled tasks ClearScheduleMsg and ClearBackAppTaskSchedule, run as the scheduler runs them.
public class ScheduleCleanupTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void ScheduleMessagesAndWriteBackLogsOlderThanThirtyDaysAreDeleted()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BF_WBLOG WHERE FID LIKE 'T5%';"
            + " INSERT INTO T_BF_WBLOG (FID, FCREATETIME) VALUES ('T5OLD', NOW() - INTERVAL '31 days'), ('T5NEW', NOW() - INTERVAL '29 days')");
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SCHEDULEMSG WHERE FMSGID LIKE 'T5%';"
            + " INSERT INTO T_BAS_SCHEDULEMSG (FMSGID, FSCHEDULETYPEID, FMSGHAPPENTIME) VALUES"
            + " ('T5OLD', 'T5', NOW() - INTERVAL '31 days'), ('T5NEW', 'T5', NOW() - INTERVAL '29 days'), ('T5NOW', 'T5', NOW())");
        Program.Call("ClearScheduleMsg", "Run", new JArray(new JObject()));
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_SCHEDULEMSG WHERE FMSGID = 'T5OLD'", -1));
        Assert.Equal(2, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_SCHEDULEMSG WHERE FMSGID IN ('T5NEW', 'T5NOW')", -1));
        Assert.Equal("T5NEW", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FID, ',') FROM T_BF_WBLOG WHERE FID LIKE 'T5%'", ""));
    }

    [Fact]
    public void BackgroundTasksOlderThanThreeDaysOrUndatedAreDeleted()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_BACKAPPTASK WHERE FID LIKE 'T5%';"
            + " INSERT INTO T_BOS_BACKAPPTASK (FID, FCREATEDATE) VALUES ('T5OLD', NOW() - INTERVAL '4 days'), ('T5NULL', NULL), ('T5NEW', NOW() - INTERVAL '2 days')");
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_MOVERPTBOOKPRINT WHERE FID = 9051; INSERT INTO T_BOS_MOVERPTBOOKPRINT (FID, FCREATEDATE) VALUES (9051, NOW() - INTERVAL '8 days')");
        Program.Call("ClearBackAppTaskSchedule", "Run", new JArray(new JObject()));
        Assert.Equal("T5NEW", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FID, ',') FROM T_BOS_BACKAPPTASK WHERE FID LIKE 'T5%'", ""));
        // A move-report booklet older than seven days has its pages cleared and is marked so.
        Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT FCLEARSTATUS FROM T_BOS_MOVERPTBOOKPRINT WHERE FID = 9051", -1));
    }
}

using System;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core;
using Newtonsoft.Json.Linq;
using Xunit;

// The scheduler (IScheduleBusinessService) as the application server drives it: read a schedule row, claim it, run its plug-in, mark it.
public class ScheduleServiceTests
{
    private readonly Context ctx = Program.Start();
    private const string Plugin = "Kingdee.BOS.App.Core.Query.ClearRecentSearchDataSchedule,Kingdee.BOS.App.Core";

    // The scheduler's class, as the host finds it by name (the platform's contract stand-in lists none of its members).
    private static Kingdee.BOS.App.Core.ScheduleService.ScheduleService Service()
    {
        return new Kingdee.BOS.App.Core.ScheduleService.ScheduleService();
    }

    // One schedule row of type id, executing at the given offset in minutes from now.
    private void Insert(string id, string cls, string status, int unit, int interval, string cron, int minutesFromNow)
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID = '" + id + "'; DELETE FROM T_BAS_SCHEDULETYPE WHERE FSCHEDULETYPEID = '" + id + "';"
            + " DELETE FROM T_BAS_SCHEDULEINFOLOG WHERE FSCHEDULETYPEID = '" + id + "';"
            + " INSERT INTO T_BAS_SCHEDULETYPE (FSCHEDULETYPEID, FSCHEDULECLASS) VALUES ('" + id + "', '" + cls + "');"
            + " INSERT INTO T_BAS_SCHEDULEINFO (FSCHEDULEID, FSCHEDULETYPEID, FEXECUTEINTERVAL, FEXECUTEINTERVALUNIT, FEXECUTETIME, FBEGINTIME, FENDTIME, FSTATUS, FISAUTOEXECUTE, FCRON, FNOTES)"
            + " VALUES ('" + id + "', '" + id + "', " + interval + ", '" + unit + "', LOCALTIMESTAMP + interval '" + minutesFromNow + " minutes', TIMESTAMP '2020-01-01', TIMESTAMP '2099-01-01', '" + status + "', '1', '" + cron + "', 'old')");
    }

    private Tuple<string, DateTime, string> Row(string id)
    {
        var r = DBUtils.ExecuteDynamicObject(ctx, "SELECT FSTATUS, FEXECUTETIME, FNOTES FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID = '" + id + "'")[0];
        return Tuple.Create(r[0].ToString(), Convert.ToDateTime(r[1]), r[2].ToString());
    }

    [Fact]
    public void RunClaimsAReadyCronScheduleRunsItsPluginAndSetsTheNextCronTimeAfterNow()
    {
        Insert("sv_cron", Plugin, "0", 5, 0, "0 0 3 * * ?", -3000);
        Schedule schedule = Service().GetSchedule(ctx, "sv_cron");
        Assert.Equal(ExecuteIntervalUnit.Corn, schedule.ExecuteIntervalUnit);
        Service().RunSchedule(ctx, schedule);

        var row = Row("sv_cron");
        Assert.Equal("0", row.Item1);
        Assert.StartsWith("成功完成执行", row.Item3);
        Assert.Equal(new TimeSpan(3, 0, 0), row.Item2.TimeOfDay);
        Assert.InRange(row.Item2, DateTime.Now, DateTime.Now.AddDays(1));
        Assert.Equal("0", DBUtils.ExecuteScalar<string>(ctx, "SELECT FINFOSTATUS FROM T_BAS_SCHEDULEINFOLOG WHERE FSCHEDULETYPEID = 'sv_cron'"));
    }

    [Fact]
    public void ALateMinuteScheduleCatchesUpOnItsOwnGridOfIntervals()
    {
        // 60-minute interval, due 150 minutes ago: the next run is 30 minutes from now (grid of the old time), not now + 60.
        Insert("sv_min", Plugin, "0", 0, 60, "", -150);
        DateTime due = Row("sv_min").Item2;
        Service().RunSchedule(ctx, Service().GetSchedule(ctx, "sv_min"));
        Assert.Equal(due.AddMinutes(180), Row("sv_min").Item2);
    }
    [Fact]
    public void ALateMonthlyScheduleMovesOnToItsFirstStepAfterNow()
    {
        // Monthly, due about 100 days ago: the next run lies after now, one month step at most away.
        Insert("sv_mon", Plugin, "0", 3, 1, "", -144000);
        Service().RunSchedule(ctx, Service().GetSchedule(ctx, "sv_mon"));
        Assert.InRange(Row("sv_mon").Item2, DateTime.Now, DateTime.Now.AddMonths(1));
    }

    [Fact]
    public void AScheduleAlreadyClaimedIsNotRunAgainAndKeepsItsRow()
    {
        Insert("sv_busy", Plugin, "2", 0, 60, "", -10);
        var before = Row("sv_busy");
        Schedule schedule = Service().GetSchedule(ctx, "sv_busy");
        schedule.Status = ScheduleStatus.New;
        Service().RunSchedule(ctx, schedule);
        Assert.Equal(before, Row("sv_busy"));
    }

    [Fact]
    public void AnUnknownPluginClassLeavesTheScheduleUnrunWithTheReasonInItsNotes()
    {
        Insert("sv_bad", "No.Such.Schedule,Kingdee.BOS.App.Core", "0", 0, 60, "", -10);
        DateTime due = Row("sv_bad").Item2;
        Service().RunSchedule(ctx, Service().GetSchedule(ctx, "sv_bad"));
        var row = Row("sv_bad");
        Assert.Equal("0", row.Item1);
        Assert.Equal(due, row.Item2);
        Assert.StartsWith("计划未执行", row.Item3);
        Assert.Contains("服务插件无效", row.Item3);
        Assert.Equal("1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FINFOSTATUS FROM T_BAS_SCHEDULEINFOLOG WHERE FSCHEDULETYPEID = 'sv_bad'"));
    }

    [Fact]
    public void AScheduleIsInsertedClaimedResetAtStartAndDeleted()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID = 'sv_w25'; DELETE FROM T_BAS_SCHEDULETYPE WHERE FSCHEDULETYPEID = 'sv_w25'; INSERT INTO T_BAS_SCHEDULETYPE (FSCHEDULETYPEID, FSCHEDULECLASS) VALUES ('sv_w25', '" + Plugin + "')");
        Program.Call("IScheduleBusinessService", "InsertSchedule", new JArray(new JObject { ["ScheduleId"] = "sv_w25", ["ScheduleTypeId"] = "sv_w25", ["ExecuteInterval"] = 30, ["Parameters"] = "p1",
            ["ExecuteTime"] = DateTime.Now, ["BeginTime"] = new DateTime(2020, 1, 1), ["EndTime"] = new DateTime(2099, 1, 1) }));
        Assert.Equal("p1", Service().GetSchedule(ctx, "sv_w25").Parameters);
        // The members given override the stored schedule's.
        Program.Call("IScheduleBusinessService", "UpdateSchedule", JArray.Parse("[{ScheduleId:'sv_w25',Parameters:'p2'}]"));
        Assert.Equal("p2|2020", Service().GetSchedule(ctx, "sv_w25").Parameters + "|" + Service().GetSchedule(ctx, "sv_w25").BeginTime.Year);
        Service().UpdateScheduleStatus(ctx, "sv_w25", (ScheduleStatus)2);
        Assert.Equal("2", DBUtils.ExecuteScalar<string>(ctx, "SELECT FSTATUS FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID = 'sv_w25'", ""));
        Program.Call("IScheduleBusinessService", "Initialize", new JArray());
        Assert.Equal("0", DBUtils.ExecuteScalar<string>(ctx, "SELECT FSTATUS FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID = 'sv_w25'", ""));
        // A claimed schedule is set back to Ready once its check is done.
        Assert.True(new Kingdee.BOS.App.Core.ScheduleService.ScheduleWriter().CheckScheduleIsReadyAndUpdateStatus(ctx, Service().GetSchedule(ctx, "sv_w25")));
        Service().UpdateScheduleStatus(ctx, "sv_w25", ScheduleStatus.Ready);
        Assert.Equal("0", DBUtils.ExecuteScalar<string>(ctx, "SELECT FSTATUS FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID = 'sv_w25'", ""));
        Service().DeleteSchedule(ctx, "sv_w25");
        Assert.Null(Service().GetSchedule(ctx, "sv_w25").ScheduleId);
    }
    // Base 27: the PaaS entry runs the schedule on a background task, which ends before the call returns.
    [Fact]
    public void ThePaaSEntryRunsTheScheduleInTheBackground()
    {
        Insert("sv_paas", Plugin, "0", 0, 60, "", -150);
        Program.Call("IPaaSScheduleService", "RunSchedule", JArray.Parse("[{'ScheduleId':'sv_paas'}]"));
        Assert.StartsWith("成功完成执行", Row("sv_paas").Item3);
    }
}

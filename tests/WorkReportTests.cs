using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.K3BD.Report;
using Kingdee.BOS.JSON;
using Newtonsoft.Json.Linq;
using Xunit;

// IWorkReportService: the current user's monthly report, its push setting, and today's time online.
public class WorkReportTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void SwitchingPushOffWritesTheUsersSettingOnce()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_REPORTSETTING WHERE FUSER = " + ctx.UserId);
        Assert.False((bool)Program.Call("IWorkReportService", "IsNotPushReport", new JArray()));
        Program.Call("IWorkReportService", "SetReportInvisible", new JArray());
        Assert.True((bool)Program.Call("IWorkReportService", "IsNotPushReport", new JArray()));
        DBUtils.Execute(ctx, "UPDATE T_BAS_REPORTSETTING SET FPUSH = '0' WHERE FUSER = " + ctx.UserId);
        Assert.False((bool)Program.Call("IWorkReportService", "IsNotPushReport", new JArray()));
        Program.Call("IWorkReportService", "SetReportInvisible", new JArray());
        Assert.Equal(1L, DBUtils.ExecuteScalar(ctx, "SELECT COUNT(*) FROM T_BAS_REPORTSETTING WHERE FPUSH = '1' AND FUSER = " + ctx.UserId));
    }

    [Fact]
    public void MonthReportGathersLoginsTopFormsAndProcessesOfThatMonth()
    {
        long me = ctx.UserId;
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERLOGINMONTH WHERE FUSERID IN (" + me + ", 3901); DELETE FROM T_BAS_OPERATIVETRACKMONTH WHERE FUSERID = " + me
            + "; DELETE FROM T_BAS_STCUSERPROCESS WHERE FMONTH = '2025-05-01'; DELETE FROM T_META_OBJECTTYPE_L WHERE FID LIKE 'T3F%';"
            + " INSERT INTO T_BAS_USERLOGINMONTH VALUES (" + me + ", '2025-05-01', 20, 150.5, '2025-05-02 07:30', 3);"
            + " INSERT INTO T_BAS_OPERATIVETRACKMONTH VALUES (" + me + ", '2025-05-01', 'T3F1', 1, 0), (" + me + ", '2025-05-01', 'T3F2', 7, 0.5), (" + me + ", '2025-05-01', 'T3F3', 6, 0),"
            + " (" + me + ", '2025-05-01', 'T3F4', 5, 0), (" + me + ", '2025-05-01', 'T3F5', 4, 0), (" + me + ", '2025-05-01', 'T3F6', 3, 0), (" + me + ", '2025-06-01', 'T3F7', 99, 0);"
            + " INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('T3F2', 2052, '销售订单'), ('T3F2', 1033, 'Sales order');"
            + " INSERT INTO T_BAS_STCUSERPROCESS VALUES (" + me + ", '2025-05-01', 'T3F2', 4), (" + me + ", '2025-05-01', 'T3F3', 2), (3901, '2025-05-01', 'T3F2', 10)");

        var report = (MonthReport)Program.Call("IWorkReportService", "QueryMonthReport", new JArray(new DateTime(2025, 5, 1)));
        Assert.Equal(20, report.WorkReport.LoginDays);
        Assert.Equal(new DateTime(2025, 5, 2, 7, 30, 0), report.WorkReport.EarliestTime);
        Assert.Equal(new[] { "T3F2", "T3F3", "T3F4", "T3F5", "T3F6" }, report.FormReport.Select(f => f.FormId));
        Assert.Equal("销售订单", report.FormReport[0].FormName);
        Assert.Equal(0.5m, report.FormReport[0].Growth);
        Assert.Equal(6, report.BusinessProcessReport.ProcessCount);
        Assert.Equal(new[] { 4, 2 }, report.BusinessProcessReport.ReportItems.Select(p => p.Counts));
        Assert.Equal(16, report.MyProcessReport.ProcessCountAllUsers);

        var empty = (MonthReport)Program.Call("IWorkReportService", "QueryMonthReport", new JArray(new DateTime(2025, 4, 1)));
        Assert.Null(empty.WorkReport);
        Assert.Null(empty.FormReport);
        Assert.Null(empty.BusinessProcessReport);
        Assert.Equal(0, empty.MyProcessReport.ProcessCount);
    }

    [Fact]
    public void OnlineTimeIsSummedPerUserNameAndCappedAtADay()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERONLINEDETAIL WHERE FUSERNAME LIKE 't3%';"
            + " INSERT INTO T_BAS_USERONLINEDETAIL VALUES ('t3a', CURRENT_DATE, 2), ('t3a', CURRENT_DATE, 1.5), ('t3b', CURRENT_DATE, 30), ('t3c', CURRENT_DATE - 1, 5)");
        var rows = ((JSONArray)Program.Call("IWorkReportService", "QueryUserOnlineDurations", new JArray())).Cast<JSONObject>()
            .Where(o => o["UserName"].ToString().StartsWith("t3")).ToList();
        Assert.Equal(new[] { "t3b", "t3a" }, rows.Select(o => o["UserName"].ToString()));
        Assert.Equal(24.0, rows[0]["OnlineDuration"]);
        Assert.Equal(3.5, rows[1]["OnlineDuration"]);
    }

    [Fact]
    public void TheYearlyReportJoinsItsKeywordAndTheMostUsedFormAndIsNullWithoutARow()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_YEARLYREPORT WHERE FUSERID = " + ctx.UserId + "; DELETE FROM T_BAS_YEARLYREPORTFORMS WHERE FUSERID = " + ctx.UserId);
        Assert.Null(Program.Call("IWorkReportService", "QueryYearlyReport", new JArray()));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_YEARLYREPORTKEYWORD WHERE FID = 96401; INSERT INTO T_BAS_YEARLYREPORTKEYWORD (FID, FWORD) VALUES (96401, '勤奋');"
            + " INSERT INTO T_BAS_YEARLYREPORT (FUSERID, FDAYS, FDURATION, FWORKTIME, FKEYWORD) VALUES (" + ctx.UserId + ", 200, 1500, 'A', 96401);"
            + " INSERT INTO T_BAS_YEARLYREPORTFORMS (FUSERID, FFORMID, FCOUNTER) VALUES (" + ctx.UserId + ", 'F96401', 3), (" + ctx.UserId + ", 'F96402', 9)");
        var report = (YearlyReport)Program.Call("IWorkReportService", "QueryYearlyReport", new JArray());
        Assert.Equal(200, report.Days);
        Assert.Equal("勤奋", report.KeyWord);
        Assert.Equal("F96402", report.FreqFormId);
        Assert.Equal(9, report.FreqUsedCounts);
    }
}

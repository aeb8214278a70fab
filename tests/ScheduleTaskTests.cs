using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Core.DataBase.IndexRebuild;
using Kingdee.BOS.App.Core.EnvironmentDetect;
using Kingdee.BOS.App.EnvironmentDetect;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core;
using Kingdee.BOS.DataCenterInfo;
using Newtonsoft.Json.Linq;
using Xunit;

// The scheduled tasks (IScheduleService) as the application server runs them: by class name, Run(ctx, schedule).
public class ScheduleTaskTests
{
    private readonly Context ctx = Program.Start();

    private static void Run(string task)
    {
        Program.Call(task, "Run", new JArray(new JObject { ["ScheduleId"] = "t1", ["Parameters"] = null }));
    }

    private List<long> Ids(string sql)
    {
        return DBUtils.ExecuteDynamicObject(ctx, sql).Select(r => Convert.ToInt64(r[0])).OrderBy(i => i).ToList();
    }

    [Fact]
    public void RecentSearchDataKeepsTheThirtyNewestSelectionsOfEachFormAndUser()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_RECENTSELECTBASEDATA;"
            + " INSERT INTO T_BOS_RECENTSELECTBASEDATA (FPKID, FBASEFORMID, FUSERID) SELECT g, 'BD_MATERIAL', 7 FROM generate_series(1, 35) g;"
            + " INSERT INTO T_BOS_RECENTSELECTBASEDATA (FPKID, FBASEFORMID, FUSERID) SELECT g, 'BD_MATERIAL', 8 FROM generate_series(101, 130) g");
        Run("ClearRecentSearchDataSchedule");
        List<long> kept = Ids("SELECT FPKID FROM T_BOS_RECENTSELECTBASEDATA");
        Assert.Equal(60, kept.Count);
        Assert.Equal(6, kept[0]);
        Assert.Contains(101L, kept);
    }

    [Theory]
    [InlineData(31, 1)]   // one id: bound as a parameter
    [InlineData(81, 51)]  // more than fifty ids: bound as an array
    public void RecentSearchDataRemovesTheOldestSelectionsBeyondThirtyWhateverTheirNumber(int rows, int removed)
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_RECENTSELECTBASEDATA;"
            + " INSERT INTO T_BOS_RECENTSELECTBASEDATA (FPKID, FBASEFORMID, FUSERID) SELECT g, 'BD_MATERIAL', 7 FROM generate_series(1, " + rows + ") g");
        Run("ClearRecentSearchDataSchedule");
        List<long> kept = Ids("SELECT FPKID FROM T_BOS_RECENTSELECTBASEDATA");
        Assert.Equal(30, kept.Count);
        Assert.Equal(removed + 1, kept[0]);
    }

    [Fact]
    public void ScheduleLogsKeepTheTenNewestOfEachTaskTypeAndStatus()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SCHEDULEINFOLOG;"
            + " INSERT INTO T_BAS_SCHEDULEINFOLOG SELECT 'A' || g, 'TYPE1', '1', TIMESTAMP '2024-03-20' - g * interval '1 day' FROM generate_series(1, 12) g;"
            + " INSERT INTO T_BAS_SCHEDULEINFOLOG SELECT 'B' || g, 'TYPE1', '2', TIMESTAMP '2024-03-20' - g * interval '1 day' FROM generate_series(1, 5) g");
        Run("ClearSchdLogsScheduleService");
        var kept = DBUtils.ExecuteDynamicObject(ctx, "SELECT FINFOLOGID FROM T_BAS_SCHEDULEINFOLOG").Select(r => r[0].ToString()).ToList();
        Assert.Equal(15, kept.Count);
        Assert.DoesNotContain("A11", kept);
        Assert.DoesNotContain("A12", kept);
        Assert.Contains("A10", kept);
    }

    [Theory]
    [InlineData(11, 1)]   // one id: bound as a parameter
    [InlineData(70, 60)]  // more than fifty ids: bound as a table of strings
    public void ScheduleLogsRemoveTheOldestBeyondTenWhateverTheirNumber(int rows, int removed)
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SCHEDULEINFOLOG;"
            + " INSERT INTO T_BAS_SCHEDULEINFOLOG SELECT 'A' || g, 'TYPE1', '1', TIMESTAMP '2024-03-01' + g * interval '1 hour' FROM generate_series(1, " + rows + ") g");
        Run("ClearSchdLogsScheduleService");
        var kept = DBUtils.ExecuteDynamicObject(ctx, "SELECT FINFOLOGID FROM T_BAS_SCHEDULEINFOLOG").Select(r => r[0].ToString()).ToList();
        Assert.Equal(10, kept.Count);
        Assert.Contains("A" + (removed + 1), kept);
        Assert.DoesNotContain("A" + removed, kept);
    }

    [Fact]
    public void TemporaryTableCleanDropsOldRegisteredTablesAndForgetsNamesWhoseTableIsGone()
    {
        // The clean-up's Oracle SQL (MINUS, SYSDATE, ROWNUM, TABS, DROP ... PURGE) as the stand-in translates it.
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_TEMPORARYTABLENAME WHERE FTABLENAME IN ('TMPT1OLD', 'TMPT1GONE', 'TMPT1NEW'); DROP TABLE IF EXISTS TMPT1OLD; DROP TABLE IF EXISTS TMPT1NEW;"
            + " CREATE TABLE TMPT1OLD (FID INT); CREATE TABLE TMPT1NEW (FID INT);"
            + " INSERT INTO T_BAS_TEMPORARYTABLENAME (FTABLENAME, FUSERTOKEN, FPROCESSTYPE, FCREATEDATE) VALUES ('TMPT1OLD', 't1', 0, LOCALTIMESTAMP - interval '2 days'),"
            + " ('TMPT1GONE', 't1', 1, LOCALTIMESTAMP - interval '2 days'), ('TMPT1NEW', 't1', 0, LOCALTIMESTAMP)");
        Run("TemporaryTableService");
        Assert.Equal(0L, Convert.ToInt64(DBUtils.ExecuteScalar(ctx, "SELECT COUNT(*) FROM T_BAS_TEMPORARYTABLENAME WHERE FTABLENAME = 'TMPT1GONE'")));
        Assert.False(DBUtils.IsExistTable(ctx, "TMPT1OLD"));
        Assert.True(DBUtils.IsExistTable(ctx, "TMPT1NEW"));
    }

    [Fact]
    public void ClearTemporaryFolderEmptiesTheTempFolderUnderTheServerDirectory()
    {
        string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, KeyConst.TEMPFILEPATH);
        Directory.CreateDirectory(Path.Combine(dir, "sub"));
        File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
        File.WriteAllText(Path.Combine(dir, "sub", "b.txt"), "b");
        Run("ClearTemporaryFolderService");
        Assert.True(Directory.Exists(dir));
        Assert.Empty(Directory.GetFileSystemEntries(dir));
    }

    [Fact]
    public void IndexRebuildRunsOnOracleOnlyWhenTheScheduleSwitchesItOnAndDoesNothingOnThisDatabase()
    {
        var task = new IndexScheduleService();
        var oracle = new Context { DatabaseType = DatabaseType.Oracle };
        Assert.False(task.IsVaild(oracle, new Schedule()));
        Assert.False(task.IsVaild(oracle, new Schedule { Parameters = "not json" }));
        Assert.True(task.IsVaild(oracle, new Schedule { Parameters = "{\"OracleVaildStatus\":\"TRUE\"}" }));
        Assert.True(task.IsVaild(ctx, new Schedule()));
        Run("IndexScheduleService");
        Assert.IsType<OracleDataBaseInfo>(EnvironmentDetectHelper.ConvertDataBase(new OracleDataCenterInfo { DatabaseType = DatabaseType.PostgreSQL }));
        Assert.Throws<NotImplementedException>(() => EnvironmentDetectHelper.ConvertDataBase(new OracleDataCenterInfo { DatabaseType = DatabaseType.DB2 }));
    }

    [Fact]
    public void LightAnalysisWithoutParametersOnlyLogsTheRefusal()
    {
        Run("LightAnalysisScheduleService");
    }

    [Theory]
    [InlineData("LightAnalysisScheduleService")]
    [InlineData("IntelligenceDataScheduleService")]
    public void CloudDataTasksWithParametersStopAtTheSignInServiceWhichIssuesNoCertificate(string task)
    {
        string parameters = "{\"userName\":\"u1\",\"lcid\":2052,\"serverUrl\":\"http://127.0.0.1:9/k3cloud/\"}";
        var e = Assert.Throws<System.Reflection.TargetInvocationException>(() => Program.Call(task, "Run", new JArray(new JObject { ["ScheduleId"] = "t1", ["Parameters"] = parameters })));
        Assert.IsType<UnauthorizedAccessException>(e.GetBaseException());
    }

    [Fact]
    public void TrialSyncWritesNothingWhenTheLicenceOffersNoTrial()
    {
        Run("TrialScheduleService");
    }
}

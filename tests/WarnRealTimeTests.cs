using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.RealTimeWarn;
using Newtonsoft.Json.Linq;
using Xunit;

// Real-time alerts (IRealTimeWarnService, WarnOperactionService): which forms and operations have rules, the cached flags, trigger actions.
public class WarnRealTimeTests
{
    private readonly Context ctx = Program.Start();

    public WarnRealTimeTests()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_RTIMEWARNSOLUTION WHERE FID LIKE 'tw-%'; DELETE FROM T_BAS_RTWARNSLRULE WHERE FID LIKE 'tw-%';"
            + " DELETE FROM T_BAS_REGULATION WHERE FID LIKE 'tw-%'; DELETE FROM T_BAS_REGTRIGGERSELECT WHERE FID LIKE 'tw-%';"
            + " INSERT INTO T_BAS_RTIMEWARNSOLUTION (FID, FBILLNO, FDOCUMENTSTATUS, FFORBIDSTATUS, FOBJECTTYPEID) VALUES"
            + " ('tw-s1', 'RT001', 'C', 'A', 'TW_Order'), ('tw-s2', 'RT002', 'A', 'A', 'TW_Draft'), ('tw-s3', 'RT003', 'C', 'A', 'TW_Forbidden');"
            + " INSERT INTO T_BAS_REGULATION (FID, FREGULARNUMBER, FDOCUMENTSTATUS, FFORBIDSTATUS) VALUES ('tw-r1', 'R1', 'C', 'A'), ('tw-r2', 'R2', 'C', 'B');"
            + " INSERT INTO T_BAS_RTWARNSLRULE (FID, FRULEID, FWARNLEVEL, FOPEVENT, FMESSAGECHANNEL) VALUES ('tw-s1', 'tw-r1', '1', '2', '1,3'), ('tw-s2', 'tw-r1', '1', '2', ''), ('tw-s3', 'tw-r2', '1', '2', '');"
            + " INSERT INTO T_BAS_REGTRIGGERSELECT VALUES ('tw-t1', 'tw-r1', 'SAVE'), ('tw-t2', 'tw-r2', 'SAVE')");
        Program.Call("IRealTimeWarnService", "ClearAllCache", new JArray());
    }

    private bool Enabled(string form, JToken codes)
    {
        return (bool)Program.Call("IRealTimeWarnService", "IsEnabledWarn", new JArray(form, codes, 0));
    }

    [Fact]
    public void AnOperationIsOnOnlyWhereAnAuditedSchemeHasAnEnabledRuleTriggeredByIt()
    {
        Assert.True(Enabled("TW_Order", "SAVE"));
        // The rule fires after the save only: the flag of the event before it is its own.
        Assert.False((bool)Program.Call("IRealTimeWarnService", "IsEnabledWarn", new JArray("TW_Order", "SAVE", 1)));
        Assert.False(Enabled("TW_Order", "DELETE"));
        Assert.True(Enabled("TW_Order", new JArray("DELETE", "SAVE")));
        Assert.False(Enabled("TW_Order", new JArray()));
        Assert.False(Enabled("TW_Draft", "SAVE"));
        Assert.False(Enabled("TW_Forbidden", "SAVE"));
    }

    [Fact]
    public void FlagsStayCachedUntilAllCachesAreCleared()
    {
        Assert.True(Enabled("TW_Order", "SAVE"));
        DBUtils.Execute(ctx, "UPDATE T_BAS_RTIMEWARNSOLUTION SET FFORBIDSTATUS = 'B' WHERE FID = 'tw-s1'");
        Assert.True(Enabled("TW_Order", "SAVE"));
        Program.Call("IRealTimeWarnService", "ClearAllCache", new JArray());
        Assert.False(Enabled("TW_Order", "SAVE"));
    }

    [Fact]
    public void AWarnRunNeedsAnOperationAndADocument()
    {
        var none = (WarnResult)Program.Call("IRealTimeWarnService", "ExecuteWarn", new JArray("TW_Order", null, "", 0));
        Assert.False(none.IsWarning);
        var noDocument = Assert.Throws<TargetInvocationException>(() => Program.Call("IRealTimeWarnService", "ExecuteWarn", new JArray("TW_Order", null, "SAVE", 0)));
        Assert.IsType<ArgumentException>(noDocument.InnerException);
        var noQueue = Assert.Throws<TargetInvocationException>(() => Program.Call("IRealTimeWarnService", "AddToWarn", new JArray("TW_Order", null, "SAVE")));
        Assert.IsType<ArgumentException>(noQueue.InnerException);
    }

    // The test bill (tests/data) with one rule on its save that has no conditions to meet (either set may pass: '0').
    private void SeedTestBillRule()
    {
        string dir = System.IO.Path.GetDirectoryName(new Uri(typeof(WarnRealTimeTests).Assembly.CodeBase).LocalPath);
        while (!System.IO.File.Exists(System.IO.Path.Combine(dir, "data", "BOS_TestBill.sql")))
        {
            dir = System.IO.Path.GetDirectoryName(dir);
        }
        DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestBill.sql")));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_REGULATION_L WHERE FID = 'tw-r3'; DELETE FROM T_BAS_RTWARNEXERESULT WHERE FBILLNO = 'RT004'; DELETE FROM T_TEST_BILL WHERE FID = 99101;"
            + " INSERT INTO T_BAS_RTIMEWARNSOLUTION (FID, FBILLNO, FDOCUMENTSTATUS, FFORBIDSTATUS, FOBJECTTYPEID) VALUES ('tw-s4', 'RT004', 'C', 'A', 'BOS_TestBill');"
            + " INSERT INTO T_BAS_REGULATION (FID, FREGULARNUMBER, FREGULAROBJECT, FCHOSECONDITION, FDOCUMENTSTATUS, FFORBIDSTATUS) VALUES ('tw-r3', 'R3', 'BOS_TestBill', '0', 'C', 'A');"
            + " INSERT INTO T_BAS_REGULATION_L (FID, FLOCALEID, FREGULARNAME) VALUES ('tw-r3', 2052, '保存即预警');"
            + " INSERT INTO T_BAS_RTWARNSLRULE (FID, FRULEID, FWARNLEVEL, FOPEVENT, FMESSAGECHANNEL, FMSGRECEIVERID) VALUES ('tw-s4', 'tw-r3', '1', '2', '1', '1');"
            + " INSERT INTO T_BAS_REGTRIGGERSELECT VALUES ('tw-t3', 'tw-r3', 'SAVE');"
            + " INSERT INTO T_TEST_BILL (FID, FBILLNO, FDOCUMENTSTATUS) VALUES (99101, 'TW001', 'A')");
    }

    private string Records()
    {
        return string.Join(",", DBUtils.ExecuteDynamicObject(ctx, "SELECT D.FRULEID, D.FSENDSTATUS FROM T_BAS_RTWARNEXERESULT R"
            + " INNER JOIN T_BAS_RTWARNEXEDETAIL D ON D.FID = R.FID WHERE R.FBILLNO = 'RT004'").Select(r => r[0] + ":" + r[1]));
    }

    [Fact]
    public void ADocumentMeetingARuleWarnsAndItsRunIsRecorded()
    {
        SeedTestBillRule();
        var result = (WarnResult)Program.Call("IRealTimeWarnService", "ExecuteWarn", new JArray("BOS_TestBill", new JObject { ["Id"] = 99101, ["FBillNo"] = "TW001" }, "SAVE", 0));
        Assert.True(result.IsWarning);
        Assert.Equal("tw-r3:1", Records());
        var other = (WarnResult)Program.Call("IRealTimeWarnService", "ExecuteWarn", new JArray("BOS_TestBill", new JObject { ["Id"] = 99101 }, "AUDIT", 0));
        Assert.False(other.IsWarning);
    }

    [Fact]
    public void ABatchReloadsItsDocumentsByKeyAndRecordsTheRun()
    {
        SeedTestBillRule();
        var results = (List<WarnResult>)Program.Call("IRealTimeWarnService", "ExecuteWarnBatch", new JArray("BOS_TestBill", new JArray(), new JArray("SAVE"), new JArray("99101"), 0));
        Assert.True(Assert.Single(results).IsWarning);
        Assert.StartsWith("tw-r3:", Records());
        // After a delete the documents no longer reload; the batch still runs on their keys.
        var deleted = (List<WarnResult>)Program.Call("IRealTimeWarnService", "ExecuteWarnBatch", new JArray("BOS_TestBill", new JArray(), new JArray("SAVE"), new JArray("99109"), 0));
        Assert.True(Assert.Single(deleted).IsWarning);
        Assert.Empty((List<WarnResult>)Program.Call("IRealTimeWarnService", "ExecuteWarnBatch", new JArray("TW_None", null, new JArray("SAVE"), new JArray("1"), 0)));
    }

    [Fact]
    public void AQueuedDocumentIsParsedLaterByTheQueuesProcessor()
    {
        SeedTestBillRule();
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_REGULATION_L WHERE FID = 'tw-r4'; INSERT INTO T_BAS_REGULATION (FID, FREGULARNUMBER, FDOCUMENTSTATUS, FFORBIDSTATUS) VALUES ('tw-r4', 'R4', 'C', 'A');"
            + " INSERT INTO T_BAS_RTWARNSLRULE (FID, FRULEID, FWARNLEVEL, FOPEVENT) VALUES ('tw-s4', 'tw-r4', '1', '2'); INSERT INTO T_BAS_REGTRIGGERSELECT VALUES ('tw-t4', 'tw-r4', 'AUDIT')");
        var processor = new Kingdee.BOS.App.Core.RealTimeWarn.MQ.MQProcessorProvider().GetMQProcessor();
        processor.Start();
        try
        {
            Program.Call("IRealTimeWarnService", "AddToWarn", new JArray("BOS_TestBill", new JObject { ["Id"] = 99101 }, "DELETE"));
            Assert.Equal("", Records());
            // The queue's run is at the operation's end: the rule on another operation is recorded as not triggered.
            Program.Call("IRealTimeWarnService", "AddToWarn", new JArray("BOS_TestBill", new JObject { ["Id"] = 99101 }, "SAVE"));
            Assert.StartsWith("tw-r4:", Records());
        }
        finally
        {
            processor.Stop();
        }
    }

    [Fact]
    public void TriggerOperationIdsMapToTheirActionCodes()
    {
        DBUtils.Execute(ctx, "INSERT INTO T_BAS_TRIGGERACTION VALUES ('tw-a1', 'TWSAVE', 'tw-op8') ON CONFLICT DO NOTHING");
        Assert.Equal("TWSAVE", Program.Call("WarnOperactionService", "GetOperationCode", new JArray("tw-op8")));
        Assert.Null(Program.Call("WarnOperactionService", "GetOperationCode", new JArray("tw-op999")));
    }
}

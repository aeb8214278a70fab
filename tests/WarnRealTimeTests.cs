using System;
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

    [Fact]
    public void TriggerOperationIdsMapToTheirActionCodes()
    {
        DBUtils.Execute(ctx, "INSERT INTO T_BAS_TRIGGERACTION VALUES ('tw-a1', 'TWSAVE', 'tw-op8') ON CONFLICT DO NOTHING");
        Assert.Equal("TWSAVE", Program.Call("WarnOperactionService", "GetOperationCode", new JArray("tw-op8")));
        Assert.Null(Program.Call("WarnOperactionService", "GetOperationCode", new JArray("tw-op999")));
    }
}

using System;
using System.IO;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// The older state-based tracking as the save, delete and status operations run it behind their licence check (IStateTrackerApplyService) on the
// tracker of tests/data/BOS_TestTracker.sql: source row 93511 (qty 10) tracked in state s1, target bills drawing on it in state s2, and the source
// showing the linked (also in boxes) and audited amounts, refusing more than its quantity and closing when all is audited.
public class StateTrackerTests
{
    private readonly Context ctx = Program.Start();

    public StateTrackerTests()
    {
        string dir = Path.Combine(Path.GetDirectoryName(new Uri(typeof(StateTrackerTests).Assembly.CodeBase).LocalPath), "data");
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "BOS_TestTracker.sql")));
        DBUtils.Execute(ctx, "DELETE FROM T_TEST_STTRACKER; DELETE FROM T_TEST_STSNAP; DELETE FROM T_TEST_STSRC WHERE FID = 93501; DELETE FROM T_TEST_STSRCENTRY WHERE FID = 93501;"
            + " INSERT INTO T_TEST_STSRC (FID, FBILLNO, FDOCUMENTSTATUS) VALUES (93501, 'STS1', 'C'); INSERT INTO T_TEST_STSRCENTRY (FENTRYID, FID, FSEQ, FQTY, FUNITID, FAUXUNITID) VALUES (93511, 93501, 1, 10, 93801, 93802)");
        Program.Call("IStateTrackerApplyService", "Save", JArray.Parse("[[{Id:93501,FEntity:[{Id:93511,FQty:10}]}],'BOS_TestStSrc']"));
    }

    private static JArray Target(int id, int qty)
    {
        return JArray.Parse("[[{Id:" + id + ",FEntity:[{Id:" + (id + 10) + ",FQty:" + qty + ",FEntity_Link:[{STableId:93412,SId:93511,T1SState:'s1',T1Amount:" + qty + "}]}]}],'BOS_TestStTgt']");
    }

    // The source row's linked and audited amounts, its row close state and its bill's.
    private string Source()
    {
        return DBUtils.ExecuteScalar<string>(ctx, "SELECT E.FLINKQTY::int || ' ' || E.FAUDITQTY::int || ' ' || E.FROWCLOSE || H.FCLOSESTATUS FROM T_TEST_STSRCENTRY E JOIN T_TEST_STSRC H ON H.FID = E.FID WHERE E.FENTRYID = 93511", "");
    }

    [Fact]
    public void TracingATargetRowUpItsStateDiagramFindsTheSourceRowItDrewOn()
    {
        Program.Call("IStateTrackerApplyService", "Save", Target(93601, 4));
        var result = (Kingdee.BOS.Core.DynamicForm.TrackOperationResult)Program.Call("TrackService", "Track", JArray.Parse("[['BillNode',{FormKey:'BOS_TestStTgt',LinkIds:['93611']}],'Track',null,false,true]"));
        var source = System.Linq.Enumerable.Single(((Kingdee.BOS.BusinessEntity.BillTrack.BillTrackData)result.DataObject[0]).Nodes, n => n.FormKey == "BOS_TestStSrc");
        // The node found holds the one route it was found on (no blank route before it).
        Assert.Equal("93412,93511", System.Linq.Enumerable.Single(source.NodeData).DataDetails[0].LinkCId);
    }

    [Fact]
    public void SavingATargetSplitsTheSourcesTrackedAmountAndDeletingItJoinsItAgain()
    {
        Program.Call("IStateTrackerApplyService", "Save", Target(93601, 4));
        Assert.Equal("4 6", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FAMOUNT::int::text, ' ' ORDER BY S2_CID) FROM T_TEST_STTRACKER", ""));
        Assert.Equal("93414,93611", DBUtils.ExecuteScalar<string>(ctx, "SELECT S2_CID FROM T_TEST_STTRACKER WHERE FAMOUNT = 4", ""));
        Program.Call("IStateTrackerApplyService", "Delete", JArray.Parse("[[{Id:93601}],'BOS_TestStTgt']"));
        Assert.Equal("10", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FAMOUNT::int::text, ' ') FROM T_TEST_STTRACKER", ""));
        Assert.Equal("0 0 AA", Source());
    }

    [Fact]
    public void TheSourceShowsTheLinkedAmountOnSaveAndTheAuditedAmountOnAudit()
    {
        Program.Call("IStateTrackerApplyService", "SaveWithBatchWriteBack", Target(93601, 4));
        Assert.Equal("4 0 AA", Source());
        Assert.Equal(0.4m, DBUtils.ExecuteScalar<decimal>(ctx, "SELECT FLINKAUXQTY FROM T_TEST_STSRCENTRY WHERE FENTRYID = 93511", 0m));
        Program.Call("IStateTrackerApplyService", "Audit", Target(93601, 4));
        Assert.Equal("4 4 AA", Source());
        Program.Call("IStateTrackerApplyService", "UnAudit", Target(93601, 4));
        Assert.Equal("4 0 AA", Source());
    }

    [Fact]
    public void MoreThanTheSourcesQuantityIsRefused()
    {
        Program.Call("IStateTrackerApplyService", "Save", Target(93601, 4));
        var error = (KDExceptionValidate)Assert.ThrowsAny<Exception>(() => Program.Call("IStateTrackerApplyService", "Save", Target(93602, 7))).InnerException;
        Assert.Equal("数量超额", error.Title);
        Assert.Equal("“收货数量”不能超过源单的下推上限！", error.Message);
    }

    [Fact]
    public void AuditingAllOfTheSourcesQuantityClosesItsRowAndBillAndUnauditingOpensThem()
    {
        Program.Call("IStateTrackerApplyService", "Save", Target(93601, 10));
        Program.Call("IStateTrackerApplyService", "Audit", Target(93601, 10));
        Assert.Equal("10 10 BB", Source());
        Program.Call("IStateTrackerApplyService", "UnAudit", Target(93601, 10));
        Assert.Equal("10 0 AA", Source());
    }

    [Fact]
    public void ARowTheFlowDoesNotReachKeepsItsStoredCloseStateForItsBill()
    {
        DBUtils.Execute(ctx, "INSERT INTO T_TEST_STSRCENTRY (FENTRYID, FID, FSEQ, FQTY, FROWCLOSE) VALUES (93512, 93501, 2, 3, 'B')");
        Program.Call("IStateTrackerApplyService", "Save", Target(93601, 10));
        Program.Call("IStateTrackerApplyService", "Audit", Target(93601, 10));
        Assert.Equal("10 10 BB", Source());
        Assert.Equal("B", DBUtils.ExecuteScalar<string>(ctx, "SELECT FROWCLOSE FROM T_TEST_STSRCENTRY WHERE FENTRYID = 93512", ""));
    }
}

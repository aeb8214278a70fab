using System;
using System.Collections.Generic;
using System.IO;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Newtonsoft.Json.Linq;
using Xunit;

// Link tracking and write-back as the save and delete operations run them behind their licence check (IBusinessFlowTrackerService, the
// step the operations call): a target bill 93301 whose row 93311 was pushed from the test bill's row 100011 (qty 5), and the write-back
// rule of tests/data/BOS_TestPush.sql adding the target quantity to the source row's linked quantity (closing the row when
// all is linked, refusing more than its quantity).
public class BusinessFlowWriteBackTests
{
    private readonly Context ctx = Program.Start();

    public BusinessFlowWriteBackTests()
    {
        string dir = Path.Combine(Path.GetDirectoryName(new Uri(typeof(BusinessFlowWriteBackTests).Assembly.CodeBase).LocalPath), "data");
        foreach (string file in new[] { "BOS_TestBill.sql", "BOS_TestPush.sql" })
        {
            DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, file)));
        }
        DBUtils.Execute(ctx, "UPDATE T_TEST_BILLENTRY SET FJOINQTY = 0, FROWCLOSE = 'A' WHERE FENTRYID = 100011; DELETE FROM T_BF_INSTANCESNAP WHERE FCID = 'BOS_TestTgtBill,FEntity_Link,93301';"
            + " DELETE FROM T_BF_INSTANCE WHERE FINSTANCEID IN (SELECT FINSTANCEID FROM T_BF_INSTANCEENTRY WHERE FSID = 100011 OR FTID = 93311);"
            + " DELETE FROM T_BF_INSTANCEENTRY WHERE FSID = 100011 OR FTID = 93311; DELETE FROM T_BF_TABLEDEFINE WHERE FFORMID IN ('BOS_TestBill', 'BOS_TestTgtBill') OR FTABLENAME IN ('T_TEST_BILLENTRY', 'T_TEST_TGTBILLENTRY');"
            + " INSERT INTO T_BF_TABLEDEFINE VALUES (93211, 'BOS_TestBill', 'FEntity', 'T_TEST_BILLENTRY', 'T_TEST_BILLENTRY', 5011), (93212, 'BOS_TestTgtBill', 'FEntity', 'T_TEST_TGTBILLENTRY', 'T_TEST_TGTBILLENTRY', 5012)");
        new Kingdee.BOS.App.Core.BusinessDataService().ClearCache("Kingdee.BOS.App.Core.BusinessFlow.BusinessFlowMetadataReader", ctx.DBId, new List<string> { "TableDefineCollection" });
    }

    private static JArray Bill(int qty)
    {
        return JArray.Parse("[[{Id:93301,BillNo:'T93301',DocumentStatus:'A',FEntity:[{Id:93311,MaterialName:'M1',Qty:" + qty
            + ",FEntity_Link:[{Id:93321,RuleId:'BOS_TestBill-BOS_TestTgtBill',STableName:'T_TEST_BILLENTRY',SBillId:100001,SId:100011}]}]}],'BOS_TestTgtBill',{}]");
    }

    private decimal JoinQty()
    {
        return DBUtils.ExecuteScalar<decimal>(ctx, "SELECT FJOINQTY FROM T_TEST_BILLENTRY WHERE FENTRYID = 100011", -1m);
    }

    [Fact]
    public void SavingWritesTheQuantityBackEditingMovesItAndDeletingTakesItBack()
    {
        Program.Call("IBusinessFlowTrackerService", "Save", Bill(2));
        Assert.Equal(2m, JoinQty());
        Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_BF_INSTANCEENTRY WHERE FSID = 100011 AND FTID = 93311 AND FTTABLENAME = 'T_TEST_TGTBILLENTRY'", 0));
        Program.Call("IBusinessFlowTrackerService", "Save", Bill(3));
        Assert.Equal(3m, JoinQty());
        Program.Call("IBusinessFlowTrackerService", "Delete", Bill(3));
        Assert.Equal(0m, JoinQty());
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_BF_INSTANCEENTRY WHERE FTID = 93311", -1));
    }

    [Fact]
    public void AFullyLinkedSourceRowClosesAndAnExcessIsRefusedWithTheOperationsWork()
    {
        Program.Call("IBusinessFlowTrackerService", "Save", Bill(2));
        Assert.Equal("A", DBUtils.ExecuteScalar<string>(ctx, "SELECT FROWCLOSE FROM T_TEST_BILLENTRY WHERE FENTRYID = 100011", ""));
        Program.Call("IBusinessFlowTrackerService", "Save", Bill(5));
        Assert.Equal("B", DBUtils.ExecuteScalar<string>(ctx, "SELECT FROWCLOSE FROM T_TEST_BILLENTRY WHERE FENTRYID = 100011", ""));
        // The operation runs in its transaction, which the refusal rolls back.
        using (new KDTransactionScope(System.Transactions.TransactionScopeOption.Required))
        {
            var error = Assert.ThrowsAny<Exception>(() => Program.Call("IBusinessFlowTrackerService", "Save", Bill(6)));
            Assert.Contains("关联数量超过数量", (error.InnerException ?? error).Message);
        }
        Assert.Equal(5m, JoinQty());
    }

    [Fact]
    public void ALinkMissingFromTheTableDefinitionsIsRefused()
    {
        var error = Assert.ThrowsAny<Exception>(() => Program.Call("IBusinessFlowTrackerService", "Save", JArray.Parse(Bill(2).ToString().Replace("'T_TEST_BILLENTRY'", "'T_NO_SUCH'").Replace("\"T_TEST_BILLENTRY\"", "\"T_NO_SUCH\""))));
        Assert.Contains("在表定义(T_BF_TableDefine)中不存在", (error.InnerException ?? error).Message);
    }

    // The target bill as the save operation stores it before it tracks the links.
    private void StoreBill(Action check)
    {
        DBUtils.Execute(ctx, "DELETE FROM T_TEST_TGTBILL WHERE FID = 93301; DELETE FROM T_TEST_TGTBILLENTRY WHERE FID = 93301; DELETE FROM T_TEST_TGTBILLENTRY_LK WHERE FENTRYID = 93311;"
            + " INSERT INTO T_TEST_TGTBILL (FID, FBILLNO, FDOCUMENTSTATUS) VALUES (93301, 'T93301', 'A'); INSERT INTO T_TEST_TGTBILLENTRY (FENTRYID, FID, FSEQ, FMATERIALNAME, FQTY) VALUES (93311, 93301, 1, 'M1', 2);"
            + " INSERT INTO T_TEST_TGTBILLENTRY_LK (FLINKID, FENTRYID, FRULEID, FSTABLENAME, FSBILLID, FSID) VALUES (93321, 93311, 'BOS_TestBill-BOS_TestTgtBill', 'T_TEST_BILLENTRY', 100001, 100011)");
        try
        {
            Program.Call("IBusinessFlowTrackerService", "Save", Bill(2));
            check();
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_TEST_TGTBILL WHERE FID = 93301; DELETE FROM T_TEST_TGTBILLENTRY WHERE FID = 93301; DELETE FROM T_TEST_TGTBILLENTRY_LK WHERE FENTRYID = 93311");
        }
    }

    [Fact]
    public void TheLinkedRowsAreTracedAStepUpSideBySideAndAsTheWholeFlow()
    {
        StoreBill(() =>
        {
            var up = (Dictionary<string, List<long>>)Program.Call("IBusinessFlowDataService", "GetTrackNodes", JArray.Parse("[{'{TableNumber:\\'T_TEST_TGTBILLENTRY\\',Seq:5012}':[93311]},false]"));
            Assert.Equal(new[] { 100011L }, up["T_TEST_BILLENTRY"]);
            var table = (Kingdee.BOS.Core.BusinessFlow.ServiceArgs.BuildBFTrackerTempTableResult)Program.Call("IBusinessFlowDataService", "BuildBFTrackerTempTable",
                JArray.Parse("[{FormId:'BOS_TestTgtBill',EntityKey:'FEntity',EntityIds:[93311],IsNewTracker:true}]"));
            Assert.Equal(100011L, DBUtils.ExecuteScalar<long>(ctx, "SELECT T_TEST_BILLENTRY FROM " + table.TempTableName + " WHERE T_TEST_TGTBILLENTRY = 93311", 0L));
            var args = (System.Collections.IList)Program.Call("ITrackAllFlowService", "LoadInstancesByCrossEntityIdArgsById", JArray.Parse("['BOS_TestTgtBill','93301']"));
            var flows = (List<BusinessFlowInstance>)Program.Call("ITrackAllFlowService", "GetInstanceByCrossEntity", new JArray(JObject.FromObject(args[0])));
            Assert.Equal("BOS_TestBill", Assert.Single(flows).FirstFormId);
        });
    }

    [Fact]
    public void BreakingALinkMarksTheRouteAndDropsTheLinkRow()
    {
        StoreBill(() =>
        {
            var result = (BreakFlowResult)Program.Call("IBusinessFlowTrackerService", "BreakBusinessFlow", JArray.Parse(
                "[{SourceFormId:'BOS_TestBill',SourceEntityKey:'FEntity',TargetFormId:'BOS_TestTgtBill',TargetEntityKey:'FEntity',Rows:[{SId:100011,SBillId:100001,TId:93311,TBillId:93301}]}]"));
            Assert.True(result.IsSuccess, result.Message);
            Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT FISBREAK FROM T_BF_INSTANCEENTRY WHERE FSID = 100011 AND FTID = 93311", -1));
            Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_TEST_TGTBILLENTRY_LK WHERE FENTRYID = 93311", -1));
        });
    }
}

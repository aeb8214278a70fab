using System;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Newtonsoft.Json.Linq;
using Xunit;

// The business-flow data and design services (IBusinessFlowDataService, IBusinessFlowService, IBusinessFlowTrackerService) as the host calls them,
// on a purchase order row 11 pushed to receipt row 21 and row 12 pushed to row 22 and then broken.
public class BusinessFlowTests
{
    private readonly Context ctx = Program.Start();

    public BusinessFlowTests()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BF_TABLEDEFINE; DELETE FROM T_BF_INSTANCE; DELETE FROM T_BF_INSTANCEENTRY; DELETE FROM T_BF_INSTANCEAMOUNT;"
            + " INSERT INTO T_BF_TABLEDEFINE VALUES (1, 'PUR_PurchaseOrder', 'FPOOrderEntry', 't_PUR_POOrderEntry', 'T_PUR_POORDERENTRY', 5001),"
            + " (2, 'STK_InStock', 'FInStockEntry', 't_STK_InStockEntry', 'T_STK_INSTOCKENTRY', 5002);"
            + " INSERT INTO T_BF_INSTANCE VALUES ('i1', 'ver1', '1001', 'i1', 'A', 'PUR_PurchaseOrder', 1001, 'PO001', NOW());"
            + " INSERT INTO T_BF_INSTANCEENTRY VALUES ('r0', 'i1', 0, '', 0, 't_PUR_POOrderEntry', 11, '1', NOW(), 0),"
            + " ('r1', 'i1', 1, 't_PUR_POOrderEntry', 11, 't_STK_InStockEntry', 21, '0', NOW(), 0),"
            + " ('r2', 'i1', 1, 't_PUR_POOrderEntry', 12, 't_STK_InStockEntry', 22, '0', NOW(), 1);"
            + " INSERT INTO T_BF_INSTANCEAMOUNT VALUES ('d1', 'r1', 'FQty', 'FRealQty', 5, NOW())");
        // The table definitions are cached per database; the next read takes the rows above.
        new Kingdee.BOS.App.Core.BusinessDataService().ClearCache("Kingdee.BOS.App.Core.BusinessFlow.BusinessFlowMetadataReader", ctx.DBId, new System.Collections.Generic.List<string> { "TableDefineCollection" });
    }

    [Fact]
    public void TableDefinitionsAreFoundByEntityAndByNumber()
    {
        var byEntity = (TableDefine)Program.Call("IBusinessFlowDataService", "GetExistTableDefinition", JArray.Parse("['PUR_PurchaseOrder','FPOOrderEntry']"));
        Assert.Equal("t_PUR_POOrderEntry", byEntity.TableNumber);
        Assert.Equal(5001, byEntity.Seq);
        Assert.Equal("STK_InStock", ((TableDefine)Program.Call("IBusinessFlowService", "LoadTableDefine", JArray.Parse("['t_STK_InStockEntry']"))).FormId);
        // Not found while adding is off.
        Assert.Null(Program.Call("IBusinessFlowService", "LoadTableDefine", JArray.Parse("['PUR_PurchaseOrder','FNoSuchEntry',false]")));
    }

    [Fact]
    public void OnlyBillsWithUnbrokenLinksCountAsPushed()
    {
        var pushed = (System.Collections.IEnumerable)Program.Call("IBusinessFlowDataService", "BillIsPush",
            JArray.Parse("['PUR_PurchaseOrder','FPOOrderEntry',{'1001':[11],'1002':[12]},null]"));
        Assert.Equal(new object[] { 1001L }, pushed.Cast<object>().ToArray());
        // A bill whose entry ids are all zero has no link to look up.
        Assert.Empty((System.Collections.IEnumerable)Program.Call("IBusinessFlowDataService", "BillIsPush", JArray.Parse("['PUR_PurchaseOrder','FPOOrderEntry',{'1003':[0]},null]")));
    }

    [Fact]
    public void InstancesAreLoadedForTargetRowsWithTheirRoutesAndAmounts()
    {
        var instances = (BusinessFlowInstanceCollection)Program.Call("IBusinessFlowDataService", "LoadInstancesByEntityId",
            JArray.Parse("[{FormId:'STK_InStock',EntityKey:'FInStockEntry',EntityIds:[21]}]"));
        BusinessFlowInstance instance = Assert.Single(instances);
        Assert.Equal("1001", instance.SourceId);
        Assert.Equal(3, ((Kingdee.BOS.Orm.DataEntity.DynamicObjectCollection)instance.DataEntity["Entity"]).Count);
        Assert.Empty((BusinessFlowInstanceCollection)Program.Call("IBusinessFlowDataService", "LoadInstancesByEntityId",
            JArray.Parse("[{FormId:'',EntityKey:'FInStockEntry',EntityIds:[21]}]")));
    }

    [Fact]
    public void VersionNumbersContinueFromTheHighestNumericOne()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BF_DEFVERSION WHERE FPROCDEFID IN ('BFT1', 'BFT2');"
            + " INSERT INTO T_BF_DEFVERSION (FID, FPROCDEFID, FNVERSION, FISDEFAULT) VALUES ('BFT1V1', 'BFT1', '0001', '1'), ('BFT1V2', 'BFT1', '0002', '0'), ('BFT1VA', 'BFT1', 'A', '0')");
        Assert.Equal("0003", Program.Call("IBusinessFlowService", "GetVersionSerialNumber", JArray.Parse("['BFT1']")));
        Assert.Equal("0001", Program.Call("IBusinessFlowService", "GetVersionSerialNumber", JArray.Parse("['BFT2']")));
        Assert.False((bool)Program.Call("IBusinessFlowService", "ValidateVersionNo", JArray.Parse("['BFT1','0002']")));
        Program.Call("IBusinessFlowService", "SetDefaultVersion", JArray.Parse("['BFT1','BFT1V2']"));
        Assert.Equal("BFT1V2", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FID, ',') FROM T_BF_DEFVERSION WHERE FPROCDEFID = 'BFT1' AND FISDEFAULT = '1'", ""));
    }

    // A flow whose version another flow takes as a sub-flow is in use though not published.
    [Fact]
    public void AFlowIsInUseWhenAnotherFlowTakesItAsASubFlow()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BF_DEFVERSION WHERE FPROCDEFID IN ('BFT3', 'BFT4'); DELETE FROM T_BF_DEFVERSIONLOOKUP WHERE FENTRYID = 'BFT3L';"
            + " INSERT INTO T_BF_DEFVERSION (FID, FPROCDEFID) VALUES ('BFT3V1', 'BFT3'), ('BFT4V1', 'BFT4');"
            + " INSERT INTO T_BF_DEFVERSIONLOOKUP (FENTRYID, FID, FOBJECTTYPEID, FNODETYPE) VALUES ('BFT3L', 'BFT4V1', 'BFT3V1', '1')");
        Assert.True((bool)Program.Call("BusinessFlowMetadataService", "IsFlowUsed", new JArray("BFT3")));
        Assert.False((bool)Program.Call("BusinessFlowMetadataService", "IsFlowUsed", new JArray("BFT4")));
    }

    [Fact]
    public void FavouritesAreAddedOnceForTheUser()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BF_MYFAVOURITE WHERE FPUBLISHENTRYID IN (901, 902)");
        Assert.True((bool)Program.Call("IBusinessFlowService", "AddFavouriteBFlow", JArray.Parse("[[901,902]]")));
        Assert.True((bool)Program.Call("IBusinessFlowService", "AddFavouriteBFlow", JArray.Parse("[[901]]")));
        Assert.Equal(2, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BF_MYFAVOURITE WHERE FPUBLISHENTRYID IN (901, 902) AND FUSERID = " + ctx.UserId, -1));
        Assert.False((bool)Program.Call("IBusinessFlowService", "AddFavouriteBFlow", JArray.Parse("[[]]")));
    }

    [Fact]
    public void TheScheduledArchiveMovesOldWriteBackSnapshotsToHistoryCompressed()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BF_INSTANCESNAP WHERE FCID LIKE 'WBT%'; DELETE FROM T_BF_INSTANCESNAPHIS WHERE FCID LIKE 'WBT%';"
            + " INSERT INTO T_BF_INSTANCESNAP (FCID, FXMLBODY, FCREATETIME, FMODIFYTIME, FFVERSION) VALUES"
            + " ('WBT1', '<x/>', NOW() - INTERVAL '1 year', NOW() - INTERVAL '1 year', '2'), ('WBT2', '<x/>', NOW(), NOW(), '2')");
        Program.Call("WBRecordSchedule", "Run", JArray.Parse("[{ScheduleId:'WBT'}]"));
        Assert.Equal("WBT2", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FCID, ',') FROM T_BF_INSTANCESNAP WHERE FCID LIKE 'WBT%'", ""));
        Assert.Equal("WBT1 1", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FCID || ' ' || FZIPTYPE, ',') FROM T_BF_INSTANCESNAPHIS WHERE FCID LIKE 'WBT%' AND FXMLBODY IS NULL AND FXMLZIP <> ''", ""));
    }

    [Fact]
    public void TheOldSnapshotUpgradeMarksTheSnapshotAndTheTableFormIsRefused()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BF_INSTANCESNAP WHERE FCID = 'BFTS1';"
            + " INSERT INTO T_BF_INSTANCESNAP (FCID, FXMLBODY, FCREATETIME, FMODIFYTIME, FFVERSION) VALUES ('BFTS1', '', NOW(), NOW(), '0')");
        Program.Call("IBusinessFlowTrackerService", "UpgradeSnapshot", JArray.Parse("['BFTS1']"));
        Assert.Equal("1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FFVERSION FROM T_BF_INSTANCESNAP WHERE FCID = 'BFTS1'", ""));
        var e = Assert.ThrowsAny<Exception>(() => Program.Call("IBusinessFlowTrackerService", "GetUpgrateTotalCount", new JArray()));
        Assert.Contains("不再支持升级为表形式存储", (e.InnerException ?? e).Message);
    }
}

// A flow chart's design saved through the flow service as the designer hands it over, its name a text by locale.
public class BusinessFlowDesignTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void ASavedFlowChartIsStoredAsAProcessDefinition()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BF_PROCDEF WHERE FID = 'BFT_FLOW1'; DELETE FROM T_BF_PROCDEF_L WHERE FID = 'BFT_FLOW1'");
        Assert.Equal("BFT_FLOW1", Program.Call("BusinessFlowMetadataService", "SaveModel",
            JArray.Parse("[{Id:'BFT_FLOW1',Number:'BF001',Name:{'2052':'测试流程'},KernelXml:'<FlowElement/>',DesignerXml:'<d/>'}]")));
        Assert.Equal("BF001", DBUtils.ExecuteScalar<string>(ctx, "SELECT FNUMBER FROM T_BF_PROCDEF WHERE FID = 'BFT_FLOW1'", ""));
        Assert.Equal("测试流程", DBUtils.ExecuteScalar<string>(ctx, "SELECT FNAME FROM T_BF_PROCDEF_L WHERE FID = 'BFT_FLOW1'", ""));
    }
}

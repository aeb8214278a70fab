using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// The older state-based tracking, the backup and snapshot upgrade schedules and flow pushing, as the host calls them on the test bills.
public class BusinessFlowStateTests
{
    private readonly Context ctx = Program.Start();

    public BusinessFlowStateTests()
    {
        string dir = Path.Combine(Path.GetDirectoryName(new Uri(typeof(BusinessFlowStateTests).Assembly.CodeBase).LocalPath), "data");
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "BOS_TestBill.sql")));
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "BOS_TestPush.sql")));
    }

    [Fact]
    public void AStateTrackedBillNeedsItsTablesRegisteredAndOneWithoutTrackersIsLeftAlone()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_TRACKERBILLTABLE WHERE FTABLEID IN (93401, 93402)");
        JArray save = JArray.Parse("[[{Id:93301,FEntity:[{Id:93311,Qty:1}]}],'BOS_TestTgtBill']");
        var error = Assert.ThrowsAny<Exception>(() => Program.Call("IStateTrackerApplyService", "Save", save));
        Assert.Contains("T_META_TRACKERBILLTABLE表中，没有FOBJECTTYPEID=BOS_TestTgtBill", (error.InnerException ?? error).Message);
        DBUtils.Execute(ctx, "INSERT INTO T_META_TRACKERBILLTABLE (FTABLEID, FTABLENAME, FOBJECTTYPEID) VALUES (93401, 'T_TEST_TGTBILL', 'BOS_TestTgtBill'), (93402, 'T_TEST_TGTBILLENTRY', 'BOS_TestTgtBill')");
        Assert.Null(Program.Call("IStateTrackerApplyService", "Save", save));
    }

    [Fact]
    public void TrackedAmountsAreSummedPerSourceLeavingOutRowsWithoutATarget()
    {
        DBUtils.Execute(ctx, "CREATE TABLE IF NOT EXISTS T_ST_BFAMOUNT (s1_Id bigint, FAmount decimal(23,10), s2_CId bigint); DELETE FROM T_ST_BFAMOUNT;"
            + " INSERT INTO T_ST_BFAMOUNT VALUES (1001, 10, 501), (1001, 5, 502), (1002, 7, 503), (1002, 100, NULL)");
        var rows = ((System.Collections.IEnumerable)Program.Call("ConvertService", "GetStateLinkAmount",
            JArray.Parse("[{Key:'s1',Parent:{TableName:'T_ST_BFAMOUNT'}},{Key:'s2'},[1001,1002]]"))).Cast<DynamicObject>().ToList();
        Assert.Equal(new[] { "1001:15", "1002:7" }, rows.Select(r => r["SId"] + ":" + Convert.ToDecimal(r["FAmount"]).ToString("0")).OrderBy(s => s));
    }

    [Fact]
    public void TheUpgradeScheduleRewritesOnlySnapshotsOfVersionNoughtFromBefore2021()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BF_INSTANCESNAP WHERE FCID LIKE 'HWT%'; DELETE FROM T_BF_INSTANCESNAPHIS WHERE FCID LIKE 'HWT%'; INSERT INTO T_BF_INSTANCESNAP (FCID, FXMLBODY, FCREATETIME, FMODIFYTIME, FFVERSION) VALUES"
            + " ('HWT1', '<Sheet><Id>HWT1</Id><Rows><Row><Id><Tbl>T_TEST_TGTBILLENTRY</Tbl><EId>1</EId></Id><SId><Tbl>T_TEST_BILLENTRY</Tbl><EId>2</EId></SId><FId></FId><LId>0</LId></Row></Rows></Sheet>', '2020-06-01', '2020-06-01', '0'),"
            + " ('HWT2', '<Sheet><Id>HWT2</Id></Sheet>', NOW(), NOW(), '0')");
        Program.Call("HisWBSnapUpgrateSchedule", "Run", JArray.Parse("[{ScheduleId:'HWS'}]"));
        string versions = DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FCID || ' ' || FFVERSION, ',' ORDER BY FCID) FROM T_BF_INSTANCESNAP WHERE FCID LIKE 'HWT%'", "");
        // The old snapshot would otherwise be taken into history by the archive schedule of another test.
        DBUtils.Execute(ctx, "DELETE FROM T_BF_INSTANCESNAP WHERE FCID LIKE 'HWT%'");
        Assert.Equal("HWT1 2,HWT2 0", versions);
    }

    [Fact]
    public void TheFirstBackupRunOnlyMarksTheArchiveFilesMovedAndTheScheduleMovesOldInstancesToHistory()
    {
        // Ten backup instances older than the archive age make one archive file; one of their amount rows holds a comma.
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FID = 'IsFinishMoveFileToBack'; DELETE FROM T_BF_ARCHIVEFILES;"
            + " DELETE FROM T_BF_INSTBACKUP WHERE FINSTANCEID LIKE 'ABK%'; DELETE FROM T_BF_INSTENTRYBACKUP WHERE FROUTEID LIKE 'ABK%'; DELETE FROM T_BF_INSTAMOUNTBACKUP WHERE FDETAILID LIKE 'ABK%';"
            + " INSERT INTO T_BF_INSTBACKUP (FINSTANCEID, FMASTERID, FBACKUPTIME) SELECT 'ABK' || i, 'ABK' || i, NOW() - INTERVAL '3 years' FROM generate_series(1, 10) i;"
            + " INSERT INTO T_BF_INSTENTRYBACKUP (FROUTEID, FINSTANCEID, FTTABLEID, FTID) SELECT 'ABK' || i, 'ABK' || i, 0, 95000 + i FROM generate_series(1, 10) i;"
            + " INSERT INTO T_BF_INSTAMOUNTBACKUP (FDETAILID, FROUTEID, FSOURCEFIELD, FTARGETFIELD, FAMOUNT) VALUES ('ABK1', 'ABK1', 'FQty', 'FQty,FAuxQty', 2)");
        Program.Call("IBusinessFlowDataService", "BackUpInstance", new JArray());
        Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_BAS_SYSPARAMETER WHERE FID = 'IsFinishMoveFileToBack'", 0));
        DBUtils.Execute(ctx, "DELETE FROM T_BF_INSTANCE WHERE FINSTANCEID = 'ABT1'; DELETE FROM T_BF_INSTANCEENTRY WHERE FINSTANCEID = 'ABT1';"
            + " DELETE FROM T_BF_INSTANCEHIS WHERE FINSTANCEID = 'ABT1'; DELETE FROM T_BF_INSTANCEENTRYHIS WHERE FINSTANCEID = 'ABT1';"
            + " INSERT INTO T_BF_INSTANCE VALUES ('ABT1', '', 'ABT1', 'ABT1', 'A', 'BOS_TestBill', 100001, 'SRC001', NOW() - INTERVAL '3 years');"
            + " INSERT INTO T_BF_INSTANCEENTRY VALUES ('ABR0', 'ABT1', 0, '', 0, 'T_TEST_BILLENTRY', 100011, '1', NOW() - INTERVAL '3 years', 0)");
        Program.Call("AutoBackupSchedule", "Run", JArray.Parse("[{ScheduleId:'ABS'}]"));
        Assert.Equal("0 1 1 1", DBUtils.ExecuteScalar<string>(ctx, "SELECT (SELECT COUNT(*) FROM T_BF_INSTANCE WHERE FINSTANCEID = 'ABT1') || ' ' || (SELECT COUNT(*) FROM T_BF_INSTANCEHIS WHERE FINSTANCEID = 'ABT1')"
            + " || ' ' || (SELECT COUNT(*) FROM T_BF_INSTANCEENTRYHIS WHERE FINSTANCEID = 'ABT1') || ' ' || (SELECT COUNT(*) FROM T_BF_ARCHIVEFILES)", ""));
        // With the flag gone, a backup run moves the file back to the backup tables, the value whole.
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FID = 'IsFinishMoveFileToBack'");
        Program.Call("IBusinessFlowDataService", "BackUpInstance", new JArray());
        Assert.Equal("FQty,FAuxQty 2", DBUtils.ExecuteScalar<string>(ctx, "SELECT FTARGETFIELD || ' ' || FAMOUNT::INT FROM T_BF_INSTAMOUNTBACKUP WHERE FDETAILID = 'ABK1'", ""));
    }

    [Fact]
    public void ABillWithoutAFlowFieldCannotPushItsFlow()
    {
        var result = (IOperationResult)Program.Call("IBusinessFlowDataService", "PushBusinessFlow", JArray.Parse("[{FormId:'BOS_TestBill',Ids:['100001']}]"));
        Assert.False(result.IsSuccess);
        Assert.Contains("单据未包含业务流程字段", result.ValidationErrors.Single().Message);
    }

    [Fact]
    public void PushingABillsFlowSavesItsLinesMessageForEachReceiver()
    {
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(Path.GetDirectoryName(new Uri(typeof(BusinessFlowStateTests).Assembly.CodeBase).LocalPath), "data", "BOS_TestTracker.sql")));
        DBUtils.Execute(ctx, "DELETE FROM T_WF_MESSAGE WHERE OBJECTTYPEID = 'BOS_TestStSrc'; DELETE FROM T_TEST_STSRC WHERE FID = 93501;"
            + " INSERT INTO T_TEST_STSRC (FID, FBILLNO, FDOCUMENTSTATUS, FBFLOWID) VALUES (93501, 'STS1', 'C', 'BFT_STVER')");
        var result = (IOperationResult)Program.Call("IBusinessFlowDataService", "PushBusinessFlow", JArray.Parse("[{FormId:'BOS_TestStSrc',Ids:['93501']}]"));
        Assert.True(result.IsSuccess);
        Assert.Equal("订单STS1待收货 请收货 93501 16394 93701", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(TITLE || ' ' || CONTENT || ' ' || KEYVALUE || ' ' || SENDERID || ' ' || RECEIVERID, ',')"
            + " FROM T_WF_MESSAGE WHERE OBJECTTYPEID = 'BOS_TestStSrc'", ""));
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Warn;
using Newtonsoft.Json.Linq;
using Xunit;

// Alert plan runs (IWarnService.TestRun/Run, WarnParserV2/V3) on a plan whose warn object watches the test bill (tests/data).
public class WarnRunTests
{
    private readonly Context ctx = Program.Start();

    public WarnRunTests()
    {
        string dir = System.IO.Path.GetDirectoryName(new Uri(typeof(WarnRunTests).Assembly.CodeBase).LocalPath);
        while (!System.IO.File.Exists(System.IO.Path.Combine(dir, "data", "BOS_TestBill.sql")))
        {
            dir = System.IO.Path.GetDirectoryName(dir);
        }
        DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestBill.sql")));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNSOLUTION WHERE FID = 'tr-p1'; DELETE FROM T_BAS_WARNSOLUTION_L WHERE FID = 'tr-p1';"
            + " DELETE FROM T_BAS_WARNCYCLE WHERE FWARNCYCLEID = 'tr-c1'; DELETE FROM T_BAS_WARNCYCLEDAILYENTRY WHERE FWARNCYCLEID = 'tr-c1';"
            + " DELETE FROM T_BAS_WARNMESSAGESET WHERE FID = 'tr-m1'; DELETE FROM T_BAS_WARNMESSAGESET_L WHERE FID = 'tr-m1';"
            + " DELETE FROM T_BAS_WARNEXECUTERESULT WHERE FWARNID = 'tr-p1'; DELETE FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID = '10007'; DELETE FROM T_BAS_SCHEDULETYPE WHERE FSCHEDULETYPEID = '10007'; DELETE FROM T_META_OBJECTTYPE WHERE FID = 'TR_Object';"
            + " DELETE FROM T_SEC_USER WHERE FUSERID IN (99501, 99502); DELETE FROM T_TEST_BILL WHERE FID BETWEEN 99500 AND 99599;"
            + " INSERT INTO T_BAS_SCHEDULETYPE (FSCHEDULETYPEID, FSCHEDULECLASS) VALUES ('10007', 'Kingdee.BOS.App.Core.WarnService,Kingdee.BOS.App.Core');"
            + " INSERT INTO T_BAS_SCHEDULEINFO (FSCHEDULEID, FSCHEDULETYPEID, FEXECUTEINTERVAL, FEXECUTEINTERVALUNIT, FEXECUTETIME, FBEGINTIME, FENDTIME, FSTATUS, FISAUTOEXECUTE, FCRON, FNOTES)"
            + " VALUES ('10007', '10007', 1, '1', LOCALTIMESTAMP, TIMESTAMP '2020-01-01', TIMESTAMP '2099-01-01', '0', '1', '', '');"
            + " INSERT INTO T_BAS_WARNCYCLE VALUES ('tr-c1', 1, TIMESTAMP '2020-01-01', TIMESTAMP '2099-01-01', TIMESTAMP '2026-01-01 08:00');"
            + " INSERT INTO T_BAS_WARNCYCLEDAILYENTRY (FENTRYID, FWARNCYCLEID, FREPEATINTERVAL, FISEXECUTEONETIME) VALUES ('tr-d1', 'tr-c1', 1, '1');"
            + " INSERT INTO T_BAS_WARNSOLUTION (FID, FBILLNO, FRUN, FSTATUS, FWARNLEVEL, FWARNCYCLEID, FWARNMSGID, FWARNOBJECT, FEXECUTETIME) VALUES"
            + " ('tr-p1', 'TRP1', '1', 0, '1', 'tr-c1', 'tr-m1', 'TR_Object', LOCALTIMESTAMP - interval '1 hour');"
            + " INSERT INTO T_BAS_WARNSOLUTION_L VALUES ('tr-l1', 'tr-p1', 2052, '草稿单据');"
            + " INSERT INTO T_BAS_WARNMESSAGESET (FID, FRECEIVERVALUE, FSENDERID, FRESULTMAXNUM, FTOTALRESULTMAXNUM) VALUES ('tr-m1', '', 1, 1000, 10000);"
            + " INSERT INTO T_BAS_WARNMESSAGESET_L (FPKID, FID, FLOCALEID, FTITLE, FCONTENT, FMERGETITLE) VALUES ('tr-m1', 'tr-m1', 2052, '单据待审', '单据 {FBillNo} 待审', '共{WarnResult.Count}张单据待审');"
            + " INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('TR_Object', 1300, 'BOS', '1', '1',"
            + " '<FormMetadata><Id>TR_Object</Id><ModelTypeId>1300</ModelTypeId><BusinessInfo><Elements><WarnForm><Id>TR_Object</Id><Key>TR_Object</Key><ElementType>1300</ElementType>"
            + "<DataSourceId>BOS_TestBill</DataSourceId></WarnForm></Elements></BusinessInfo></FormMetadata>');"
            + " INSERT INTO T_SEC_USER (FUSERID, FNAME, FFORBIDSTATUS, FUSERACCOUNT) VALUES (99501, 'tr one', 'A', 'trone'), (99502, 'tr two', 'A', 'trtwo');"
            + " INSERT INTO T_TEST_BILL (FID, FBILLNO, FDOCUMENTSTATUS) VALUES (99501, 'TR501', 'A')");
    }

    private Kingdee.BOS.App.Core.Warn.WarnParseRunResult DryRun(int resultMaxNum)
    {
        DBUtils.Execute(ctx, "UPDATE T_BAS_WARNMESSAGESET SET FRESULTMAXNUM = " + resultMaxNum + " WHERE FID = 'tr-m1'");
        WarnSchedule plan = new Kingdee.BOS.App.Core.WarnService().GetWarnScheduleById(ctx, "tr-p1");
        var parser = new Kingdee.BOS.App.Core.Warn.WarnParserV3(ctx);
        parser.SetTestUserIds(new List<long> { 99501, 99502 });
        return parser.ParseExecuteTest(plan);
    }

    [Fact]
    public void ADryRunCountsTheMessagesForEachReceiverAgainstTheLimits()
    {
        // From the host the plan's receivers come from the workflow engine's member service, which is not here.
        var hosted = (Kingdee.BOS.BusinessEntity.ResultInfo)Program.Call("IWarnService", "Run", JArray.Parse("[{ScheduleId:'10007_tr-p1'},0,{IsRunTest:'TRUE'}]"));
        Assert.Equal("缺失接收人设置;", hosted.Message);
        int bills = DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_TEST_BILL", 0);
        var result = DryRun(1000);
        Assert.True(result.IsSuccessful);
        Assert.StartsWith("【检测正常】\n接收人：2个 （建议值：不超过100人），\n每个用户消息" + bills + "条", result.Message);
        // Over the cap a reminder is saved first: its form's save stops at the licence check.
        var over = DryRun(bills - 1);
        Assert.False(over.IsSuccessful);
        Assert.Contains("Save of BAS_WarnExecRemind", over.Message);
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_WARNEXECREMIND WHERE FWARNBILLNO = 'TRP1'", -1));
        // A receiver setting whose members resolve to none: the test users stand in.
        DBUtils.Execute(ctx, "UPDATE T_BAS_WARNMESSAGESET SET FRECEIVERVALUE = 'tr-r1' WHERE FID = 'tr-m1'");
        Assert.StartsWith("【检测正常】\n接收人：2个", DryRun(1000).Message);
    }

    [Fact]
    public void ATestRunBuildsTheMessagesAndIsRecordedWhenTheirSaveIsRefused()
    {
        // Behind the licence check the messages built, one a bill under one merged message, are stored with their texts.
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNINSIDEMESSAGE WHERE FID IN (SELECT FID FROM T_BAS_WARNINSIDEMESSAGE_L WHERE FTITLE = '单据待审'); DELETE FROM T_BAS_WARNINSIDEMESSAGE_L WHERE FTITLE = '单据待审'");
        Licence.Behind(ctx, "BAS_WARNINSIDEMESSAGE", "Save", () => Program.Call("IWarnService", "TestRun", JArray.Parse("['tr-p1',[99501]]")), new Kingdee.BOS.App.Core.Save(ctx));
        Assert.Equal(DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_TEST_BILL", 0) + " 1", DBUtils.ExecuteScalar<string>(ctx, "SELECT COUNT(1) || ' ' || COUNT(DISTINCT m.FMESSAGEID) FROM T_BAS_WARNINSIDEMESSAGE m"
            + " JOIN T_BAS_WARNINSIDEMESSAGE_L l ON l.FID = m.FID AND l.FLOCALEID = 2052 WHERE l.FTITLE = '单据待审'", null));
        string info = DBUtils.ExecuteScalar<string>(ctx, "SELECT FEXECUTEINFO FROM T_BAS_WARNEXECUTERESULT WHERE FWARNID = 'tr-p1'", "");
        Assert.Contains("Save of BAS_WARNINSIDEMESSAGE", info);
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_WARNMERGEMESSAGE WHERE FWARNID = 'tr-p1'", -1));
        // The default parser of a plan run builds the merged messages and stops at the same save.
        WarnSchedule plan = new Kingdee.BOS.App.Core.WarnService().GetWarnScheduleById(ctx, "tr-p1");
        var parser = new Kingdee.BOS.App.Core.Warn.WarnParserV3(ctx);
        parser.SetMessageSendUserIds(new List<long> { 99501 });
        var run = parser.ParseExecute(plan);
        Assert.False(run.IsSuccessful);
        Assert.Contains("Save of BAS_WARNINSIDEMESSAGE", run.Message);
    }

    [Fact]
    public void AReceiversMessagesSplitByAGroupFieldKeepThoseWithoutAValue()
    {
        // The old parser splits each receiver's merged message by the plan's group fields (WarnWriter.SendInsideMessage).
        var table = new System.Data.DataTable();
        table.Columns.Add("FDEPT");
        table.Rows.Add("D1");
        table.Rows.Add(DBNull.Value);
        table.Rows.Add("D1");
        var items = table.Rows.Cast<System.Data.DataRow>().Select(r => new Kingdee.BOS.Core.Warn.Message.WarnMessageItem { ReportDataRow = r }).ToList();
        var split = new Kingdee.BOS.App.Core.Warn.GroupByMergeTitle(new Kingdee.BOS.Core.Warn.Message.WarnMessage(), new WarnSchedule(), new List<string> { "{TR.FDept}" })
            .ToSplitAndSave(new Dictionary<long, List<Kingdee.BOS.Core.Warn.Message.WarnMessageItem>> { { 99501, items } }, true);
        Assert.Equal(new[] { 2, 1 }, split[99501].Select(g => g.Count));
    }

    [Fact]
    public void MessageVariablesAreParsedAndReadOnRowsLackingAValue()
    {
        // A report text with a one-part variable before a two-part one gives both.
        Assert.Equal(2, Kingdee.BOS.App.Core.Warn.Parser.WarnMessageVeriableHelper.GetVeriablesListFromString("{FQty} / {FBillHead.FQty}", true).Count);
        // A row without a document status reads as empty text.
        var table = new System.Data.DataTable();
        table.Columns.Add("FDocumentStatus");
        table.Rows.Add(DBNull.Value);
        var status = new Kingdee.BOS.Core.Metadata.FieldElement.BillStatusField { Key = "FDocumentStatus" };
        status.StatusItems.Add(new Kingdee.BOS.Core.Metadata.StatusElement.StatusItem { StatusValue = "A", StatusName = new LocaleValue("创建", 2052) });
        object text;
        Assert.True(Kingdee.BOS.App.Core.Warn.Variable.VariableValueReaderFactrory.Create().TryGetDisplayValue(new Kingdee.BOS.Core.Warn.Message.WarnRowDataRow(table.Rows[0]), new WarnVariableField(status), out text));
        Assert.Equal("", text);
    }

    [Fact]
    public void TheSyncRebuildsOnlyRegistryEntriesOlderThanTheirWarnForm()
    {
        DBUtils.Execute(ctx, "UPDATE T_META_OBJECTTYPE SET FMODIFYDATE = LOCALTIMESTAMP WHERE FMODELTYPEID = 1300 AND FMODIFYDATE IS NULL;"
            + " DELETE FROM T_BAS_WARNOBJECT WHERE FID LIKE 'tr-%' OR FNUMBER IN (SELECT FID FROM T_META_OBJECTTYPE WHERE FMODELTYPEID = 1300);"
            + " INSERT INTO T_BAS_WARNOBJECT (FID, FNUMBER, FMODIFYDATE) SELECT 'tr-' || FID, FID, TIMESTAMP '2999-01-01' FROM T_META_OBJECTTYPE WHERE FMODELTYPEID = 1300;"
            + " UPDATE T_BAS_WARNOBJECT SET FMODIFYDATE = TIMESTAMP '2000-01-01' WHERE FNUMBER = 'TR_Object'");
        int kept = DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_WARNOBJECT WHERE FID LIKE 'tr-%'", -1) - 1;
        // The stale entry is deleted and its rebuilt entry saved, behind the licence check (whose refusal the sync only logs).
        Licence.Behind(ctx, "BAS_WarnObject", "Save", () => Assert.True(((Kingdee.BOS.BusinessEntity.ResultInfo)Program.Call("IWarnService", "ExecuteWarnObjectSyncTask", new JArray())).Successful),
            new Kingdee.BOS.App.Core.Save(ctx));
        Assert.Equal("TR_Object", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FNUMBER, ',') FROM T_BAS_WARNOBJECT WHERE FNUMBER = 'TR_Object' AND FID NOT LIKE 'tr-%' AND FMODIFYDATE > TIMESTAMP '2000-01-01'", null));
        Assert.Equal(kept, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_WARNOBJECT WHERE FID LIKE 'tr-%'", -1));
    }

    [Fact]
    public void TheSyncSavesNoPlugInRowsForAWarnFormWithoutADataSource()
    {
        // TR_Bare has a plug-in and no data source, so it gets no registry entry; every other entry is newer than its form.
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'TR_Bare'; INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('TR_Bare', 1300, 'BOS', '1', '1',"
            + " '<FormMetadata><Id>TR_Bare</Id><ModelTypeId>1300</ModelTypeId><BusinessInfo><Elements><WarnForm><Id>TR_Bare</Id><Key>TR_Bare</Key><ElementType>1300</ElementType>"
            + "<WarnAppPlugins><PlugIn><Id>TrPlug</Id><ClassName>TrPlug</ClassName></PlugIn></WarnAppPlugins></WarnForm></Elements></BusinessInfo></FormMetadata>');"
            + " UPDATE T_META_OBJECTTYPE SET FMODIFYDATE = LOCALTIMESTAMP WHERE FMODELTYPEID = 1300; DELETE FROM T_BAS_WARNOBJECT WHERE FID LIKE 'tr-%' OR FNUMBER IN (SELECT FID FROM T_META_OBJECTTYPE WHERE FMODELTYPEID = 1300);"
            + " INSERT INTO T_BAS_WARNOBJECT (FID, FNUMBER, FMODIFYDATE) SELECT 'tr-' || FID, FID, TIMESTAMP '2999-01-01' FROM T_META_OBJECTTYPE WHERE FMODELTYPEID = 1300 AND FID <> 'TR_Bare';"
            + " INSERT INTO T_META_OPERATESERVICEPLUGIN (FID, FFORMID, FOPERATENUMBER, FPLUGINCLASS) VALUES (990002, 'BAS_WarnObjRegPlugin', 'Save', '" + typeof(Licence.Handed).AssemblyQualifiedName + "')");
        Licence.Handed.Last = null;
        try
        {
            Program.Call("IWarnService", "ExecuteWarnObjectSyncTask", new JArray());
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_META_OPERATESERVICEPLUGIN WHERE FID = 990002");
        }
        // No plug-in row is handed to its save.
        Assert.Null(Licence.Handed.Last);
    }
}

using System;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.JSON;
using Newtonsoft.Json.Linq;
using Xunit;

// IInOutDataService (Excel import and export) as the host calls it: assistant-data sequences, users' import
// column mappings and the export records of the export queue.
public class InOutDataTests
{
    private readonly Context ctx = Program.Start();

    private static object Call(string method, params object[] args)
    {
        return Program.Call("IInOutDataService", method, new JArray(args));
    }

    [Fact]
    public void AssistantDataSequenceIsTheHighestOfTheCategoryOrZero()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_ASSISTANTDATA WHERE FID IN ('t23a', 't23b'); DELETE FROM T_BAS_ASSISTANTDATAENTRY WHERE FID IN ('t23a', 't23b');"
            + " INSERT INTO T_BAS_ASSISTANTDATA (FID, FNUMBER) VALUES ('t23a', 'T23A'), ('t23b', 'T23B');"
            + " INSERT INTO T_BAS_ASSISTANTDATAENTRY (FENTRYID, FID, FSEQ) VALUES ('t23a1', 't23a', 3), ('t23a2', 't23a', 7), ('t23b1', 't23b', 9)");
        Assert.Equal(7, Call("GetMaxASSISTANTDATASeq", "T23A"));
        Assert.Equal(0, Call("GetMaxASSISTANTDATASeq", "T23-NONE"));
    }

    [Fact]
    public void ImportMappingIsTheCurrentUsersOwn()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_IMPORTTEMPLATESETS WHERE FFORMID = 'T23_BILL';"
            + " INSERT INTO T_BAS_IMPORTTEMPLATESETS (FID, FFORMID, FCREATORID, FCONFIGDATA, FVERSION) VALUES ('t23m1', 'T23_BILL', " + ctx.UserId + ", '{\"FBillNo\":\"A\"}', '42'),"
            + " ('t23m2', 'T23_BILL', " + (ctx.UserId + 1) + ", '{\"FBillNo\":\"B\"}', '43')");
        Assert.Equal("A", ((JSONObject)Call("GetUserConfigData", "T23_BILL"))["FBillNo"]);
        Assert.Equal("42", Call("GetUserConfigDataVersion", "T23_BILL"));
        Assert.Null(Call("GetUserConfigData", "T23_NONE"));
        Assert.Equal(KDTimeZone.MinSystemDateTime.Ticks.ToString(), Call("GetUserConfigDataVersion", "T23_NONE"));
    }

    [Fact]
    public void ExportRecordsRunEndAndAbandonedOnesBreak()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_EXPORTRECORD WHERE FID BETWEEN 2301 AND 2309;"
            + " INSERT INTO T_BAS_EXPORTRECORD (FID, FOPERATIONSTATUS) VALUES (2301, 'A'), (2302, 'B'), (2303, 'A')");
        Assert.Equal(true, Program.Call("IInOutDataService", "WaitToExport", new JArray(2303L, null, null)));
        Func<long, string> status = id => DBUtils.ExecuteScalar<string>(ctx, "SELECT FOPERATIONSTATUS FROM T_BAS_EXPORTRECORD WHERE FID = " + id);
        Assert.Equal(new[] { "D", "D", "B" }, new[] { 2301L, 2302L, 2303L }.Select(status));

        Call("UpdateExportSuccess", 2303L);
        Assert.Equal("C", status(2303));
        Assert.NotNull(DBUtils.ExecuteScalar<object>(ctx, "SELECT FCOSTTIME FROM T_BAS_EXPORTRECORD WHERE FID = 2303"));
        Call("UpdateExportError", 2302L, new string('x', 2100));
        Assert.Equal("E", status(2302));
        Assert.Equal(1950, DBUtils.ExecuteScalar<int>(ctx, "SELECT LENGTH(FMESSAGE) FROM T_BAS_EXPORTRECORD WHERE FID = 2302", 0));
        Call("UpdateExportBreak", 2303L);
        Assert.Equal("D", status(2303));
    }

    [Fact]
    public void JoiningTheExportQueueRecordsAWaitingJobOfTheUser()
    {
        long id = (long)Call("JoinToExportQueue", 7);
        Assert.Equal("A/7/" + ctx.UserId, DBUtils.ExecuteScalar<string>(ctx, "SELECT FOPERATIONSTATUS || '/' || FTOTALROWCOUNT || '/' || FUSERID FROM T_BAS_EXPORTRECORD WHERE FID = " + id));
    }

    [Fact]
    public void DataMigrationTablesAreDroppedAndForgottenAndAnUnknownUpgradePlugInIsReported()
    {
        DBUtils.Execute(ctx, "DROP TABLE IF EXISTS D_T23MIG; DROP TABLE IF EXISTS Z_D_T23MIG; CREATE TABLE D_T23MIG (FID int); CREATE TABLE Z_D_T23MIG (FID int);"
            + " DELETE FROM T_BAS_TEMPORARYTABLENAME WHERE FTABLENAME LIKE '%T23%';"
            + " INSERT INTO T_BAS_TEMPORARYTABLENAME (FTABLENAME) VALUES ('D_T23MIG'), ('Z_D_T23MIG'), ('D_T23GONE'), ('T23_KEPT')");
        Call("ClearDataMigrationTempTable");
        Assert.Equal("T23_KEPT", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FTABLENAME, ',') FROM T_BAS_TEMPORARYTABLENAME WHERE FTABLENAME LIKE '%T23%'"));
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM pg_tables WHERE tablename IN ('d_t23mig', 'z_d_t23mig')", -1));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_TEMPORARYTABLENAME WHERE FTABLENAME = 'T23_KEPT'");

        var result = (Kingdee.BOS.Core.DynamicForm.IOperationResult)Call("CustomUpgradeData", new JObject(), "No.Such.UpgradePlugIn", new JObject());
        Assert.False(result.IsSuccess);
        Assert.Equal("无效插件自定义数据升级插件:No.Such.UpgradePlugIn", Assert.Single(result.OperateResult).Message);
    }

    [Fact]
    public void ACallersSqlRunsWithItsNamedValuesOrWithoutAny()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_IMPORTTEMPLATESETS WHERE FFORMID = 'T23_SQL'; INSERT INTO T_BAS_IMPORTTEMPLATESETS (FID, FFORMID, FVERSION) VALUES ('t23q1', 'T23_SQL', '1'), ('t23q2', 'T23_SQL', '2')");
        var named = (System.Data.DataSet)Call("LoadDataSet", "SELECT FID FROM T_BAS_IMPORTTEMPLATESETS WHERE FFORMID = @f AND FVERSION = @v", new JObject { ["@f"] = "T23_SQL", ["@v"] = "2" });
        Assert.Equal("t23q2", Assert.Single(named.Tables[0].Rows.Cast<System.Data.DataRow>())["FID"]);
        var plain = (System.Data.DataSet)Call("LoadDataSet", "SELECT FID FROM T_BAS_IMPORTTEMPLATESETS WHERE FFORMID = 'T23_SQL'", null);
        Assert.Equal(2, plain.Tables[0].Rows.Count);
    }

    [Fact]
    public void ImportedRowsAreSavedIntoTheTempTablesOfTheForm()
    {
        var service = Kingdee.BOS.Contracts.ServiceFactory.GetService<Kingdee.BOS.Contracts.IMetaDataService>(ctx);
        var source = (Kingdee.BOS.Core.Metadata.FormMetadata)service.Load(ctx, "BD_Department", true);
        var meta = (Kingdee.BOS.Core.Metadata.FormMetadata)service.Load(ctx, "BD_Department", false);
        Assert.NotSame(source, meta);
        var doc = new Kingdee.BOS.Orm.DataEntity.DynamicObject(source.BusinessInfo.GetDynamicObjectType());
        doc["Number"] = "T56-1";
        doc["ForbidStatus"] = "A";
        doc["DocumentStatus"] = "C";
        new Kingdee.BOS.App.Core.InOutDataService().ImportDataToTempTable(ctx, new[] { doc }, meta);
        Assert.Equal("T56-1/C", DBUtils.ExecuteScalar<string>(ctx, "SELECT FNUMBER || '/' || FDOCUMENTSTATUS FROM D_T_BD_DEPARTMENT"));
    }

    [Fact]
    public void ABillsTextsGoIntoTheTempTablesAsGivenAndItsDateOrTextsMayBeLeftOut()
    {
        string dir = System.IO.Path.GetDirectoryName(new Uri(typeof(InOutDataTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestBill.sql")));
        // A copy of the test bill: the import points the form it loads at the temp tables, in the process's cache.
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T56_Bill'; INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML)"
            + " SELECT 'T56_Bill', FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, REPLACE(FKERNELXML, 'BOS_TestBill', 'T56_Bill') FROM T_META_OBJECTTYPE WHERE FID = 'BOS_TestBill'");
        Program.Call("InOutDataService", "ImportDataToTempTable", JArray.Parse("[[{FBillNo:'T56-B',FDocumentStatus:'A',FNote:'n56',FEntity:[{FMaterialName:'m56',FQty:1,FRowClose:'A'}]},{FBillNo:'T56-C',FDocumentStatus:'A',FEntity:[{FQty:2,FRowClose:'A'}]}],'T56_Bill',1,0]"));
        Assert.Equal("n56|m56", DBUtils.ExecuteScalar<string>(ctx, "SELECT h.FNOTE || '|' || e.FMATERIALNAME FROM D_T_TEST_BILL h JOIN D_T_TEST_BILLENTRY e ON e.FID = h.FID WHERE h.FBILLNO = 'T56-B'", null));
        Assert.Equal("|", DBUtils.ExecuteScalar<string>(ctx, "SELECT h.FNOTE || '|' || e.FMATERIALNAME FROM D_T_TEST_BILL h JOIN D_T_TEST_BILLENTRY e ON e.FID = h.FID WHERE h.FBILLNO = 'T56-C'", null));
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.App.Core.PreInsertData;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// The import, export, report and query jobs that take a form, on the test bill (tests/data/BOS_TestBill.sql) and its rows.
public class InOutFormTests
{
    private readonly Context ctx = Program.Start();

    public InOutFormTests()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(InOutFormTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")));
        DBUtils.Execute(ctx, "DELETE FROM T_TEST_BILL WHERE FID IN (2391, 2392); DELETE FROM T_TEST_BILLENTRY WHERE FID IN (2391, 2392);"
            + " INSERT INTO T_TEST_BILL (FID, FBILLNO, FDOCUMENTSTATUS, FNOTE) VALUES (2391, 'T23-1', 'A', 'n1'), (2392, 'T23-2', 'C', 'n2');"
            + " INSERT INTO T_TEST_BILLENTRY (FENTRYID, FID, FSEQ, FMATERIALNAME, FQTY) VALUES (23911, 2391, 1, 'm1', 2), (23921, 2392, 1, 'm2', 3);"
            + " DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T23_NOTE'; DELETE FROM T_META_OBJECTTYPE_L WHERE FID = 'T23_NOTE'");
    }

    private FormMetadata Form(string formId)
    {
        return (FormMetadata)Kingdee.BOS.Contracts.ServiceFactory.GetService<Kingdee.BOS.Contracts.IMetaDataService>(ctx).Load(ctx, formId, true);
    }

    [Fact]
    public void ImportTemplatesAndExportSheetsHoldTheFormsFieldsByEntity()
    {
        var template = (DataSet)Program.Call("IInOutDataService", "GetImportTemplateData", new JArray("BOS_TestBill"));
        DataTable sheet = Assert.Single(template.Tables.Cast<DataTable>());
        Assert.Equal(new[] { "FBillNo", "FMaterialName", "FQty" }, new[] { "FBillNo", "FMaterialName", "FQty" }.Where(k => sheet.Columns.Contains(k)));
        Assert.StartsWith("*", (string)sheet.Rows[1]["FMaterialName"]);
        Assert.False(((string)sheet.Rows[1]["FNote"]).StartsWith("*"));

        var export = (DataSet)Program.Call("IInOutDataService", "GetExportData", new JArray("BOS_TestBill", new JArray(), false));
        Assert.Equal("FBillNo", export.Tables[0].Rows[0]["FBillNo"]);
        Assert.NotNull(Program.Call("IInOutDataService", "LoadTemplateWithDefault", new JArray("BOS_TestBill")));
    }

    [Fact]
    public void TheImportTemplateWithoutGroupsHasASheetForEachEntity()
    {
        var template = (DataSet)Program.Call("IInOutDataService", "GetImportTemplateNoGroup", new JArray("BOS_TestBill"));
        Assert.Equal(new[] { "测试单据#单据头(FBillHead)", "测试单据#明细(FEntity)" }, template.Tables.Cast<DataTable>().Select(t => t.TableName));
    }

    [Fact]
    public void QueriesAndReportSourcesReadTheBillsThroughTheirForm()
    {
        var rows = (DynamicObjectCollection)Program.Call("IQueryService", "GetDynamicObjectCollection",
            JArray.Parse("[{'FormId':'BOS_TestBill','SelectItems':[{'Key':'FBillNo'}],'FilterClauseWihtKey':\"FDocumentStatus = 'C'\"}, null]"));
        Assert.Contains("T23-2", rows.Select(r => (string)r["FBillNo"]));
        Assert.DoesNotContain("T23-1", rows.Select(r => (string)r["FBillNo"]));
        Assert.True((long)Program.Call("ConvertCountQueryService", "GetDataRowCount", JArray.Parse("[{'FormId':'BOS_TestBill','SelectItems':[{'Key':'FBillNo'}]}, null]")) >= 2);
        var byIds = new Kingdee.BOS.App.Core.Query.QueryService().GetDynamicObjectCollection(ctx, new Kingdee.BOS.Core.SqlBuilder.QueryBuilderParemeter
        {
            FormId = "BOS_TestBill",
            SelectItems = Kingdee.BOS.Core.Metadata.SelectorItemInfo.CreateItems("FBillNo"),
            FilterClauseWihtKey = "exists (" + Kingdee.BOS.Util.StringUtils.GetSqlWithCardinality(2, "@FID", 1, false) + " where b.FID = t0.FID)"
        }, new List<SqlParam> { new SqlParam("@FID", KDDbType.udt_inttable, new[] { 2392L, 1L }) });
        Assert.Equal("T23-2", Assert.Single(byIds)["FBillNo"]);
        var table = new Kingdee.BOS.App.Core.Query.QueryService().GetDataTable(ctx, new Kingdee.BOS.Core.SqlBuilder.QueryBuilderParemeter
        {
            FormId = "BOS_TestBill",
            SelectItems = Kingdee.BOS.Core.Metadata.SelectorItemInfo.CreateItems("FBillNo"),
            FilterClauseWihtKey = "FBillNo = @BillNo",
            SqlParams = new List<SqlParam> { new SqlParam("@BillNo", KDDbType.String, "T23-2") }
        });
        Assert.Equal("T23-2", Assert.Single(table.Rows.Cast<DataRow>())[0]);
        var missing = Assert.Throws<System.Reflection.TargetInvocationException>(() => Program.Call("IQueryService", "GetDynamicObjectCollection", JArray.Parse("[{'FormId':'BOS_TestBill'}, null]")));
        Assert.IsType<ArgumentNullException>(missing.InnerException);

        var schema = (Tuple<DataSet, Dictionary<string, string>>)Program.Call("IDevReportService", "GetSchemaData", new JArray("BOS_TestBill"));
        Assert.Equal(new[] { "T_TEST_BILL", "T_TEST_BILLENTRY" }, schema.Item1.Tables.Cast<DataTable>().Select(t => t.TableName));
        Assert.Equal("单据编号", schema.Item2["T_TEST_BILL.FBillNo"]);
    }

    [Fact]
    public void BillsWithoutAUsableNoteTemplateAreNotPrinted()
    {
        var plan = (PrintOperationResult)Program.Call("IPrintService", "GetPrintOperationResult", JArray.Parse("[{'FormId':'BOS_TestBill','BillIds':['2391','2392']}]"));
        Assert.False(plan.Success);
        Assert.Contains("T23-1(2391)", plan.ErrMessage);
        Assert.Null(Program.Call("IPrintService", "GetPrintOperationResult", JArray.Parse("[{'FormId':'BOS_TestBill'}]")));
        Assert.False(((PrintTemplateSetting)Program.Call("IPrintService", "GetPrintTemplateSetting", new JArray("BOS_TestBill", 1L))).ValidateNotePermission);
        var pages = (ResultInfo<List<JSONObject>>)Program.Call("IPrintService", "GenerateNotePrintPage", JArray.Parse("[{'FormId':'BOS_TestBill','ItemList':[{'TemplateId':'T1','BillId':'2391'}]}]"));
        Assert.Equal("UsableTemplates is null Or Empty (formId is BOS_TestBill)", pages.Message);
    }

    [Fact]
    public void ImportedBillsMissARequiredEntryFieldOnlyWhereItIsBlank()
    {
        // The host hands the bills on as the rows of their entities (an ExtendedDataEntitySet).
        var answer = (Dictionary<string, object>)Program.Call("InputOutputLib", "CheckDynamicObject", JArray.Parse("[[{FEntity:[{FMaterialName:'m1'},{FMaterialName:''}]}],'BOS_TestBill',null]"));
        Assert.False((bool)answer["return"]);
        Assert.Contains("FMaterialName", Assert.Single(((Kingdee.BOS.Core.DynamicForm.IOperationResult)answer["result"]).OperateResult).Message);
    }

    [Fact]
    public void ImportSheetsWithBillNumbersOnlyInSomeRowsAreRefused()
    {
        var answer = (IDictionary<string, object>)Program.Call("IInOutDataService", "CheckDataTable",
            JArray.Parse("[{'Head(FBillHead)':[{FBillNo:'a'},{FBillNo:''}]},'BOS_TestBill',null]"));
        Assert.False((bool)answer["return"]);
        Assert.Equal("单据编号字段必须全部填写或者全部不填写！", Assert.Single(((Kingdee.BOS.Core.DynamicForm.IOperationResult)answer["result"]).OperateResult).Message);
    }

    [Fact]
    public void NoteTemplatesOfTheBillAreListedAndItsPagesAreRefusedByTheWebLayerOrForAnUnknownTemplate()
    {
        DBUtils.Execute(ctx, "INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FBASEOBJECTID, FVERSION, FMAINVERSION) VALUES ('T23_NOTE', 600, 'BOS_TestBill', '1', '1');"
            + " INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('T23_NOTE', 2052, '测试套打')");
        Assert.Equal("测试套打", ((Dictionary<string, string>)Program.Call("IPrintService", "GetTemplatesByFormId", new JArray("BOS_TestBill")))["T23_NOTE"]);
        Assert.Equal(new[] { "T23_NOTE" }, ((Dictionary<string, string>)Program.Call("IPrintService", "GetTemplateNames", JArray.Parse("[['T23_NOTE','T23_NONE']]"))).Keys);
        var pages = (ResultInfo<List<JSONObject>>)Program.Call("IPrintService", "GenerateNotePrintPage",
            JArray.Parse("[{'FormId':'BOS_TestBill','ItemList':[{'TemplateId':'T23_NOTE','BillId':'2391'},{'TemplateId':'T1','BillId':'2391'},{'TemplateId':'T23_NOTE'}]}]"));
        Assert.False(pages.Successful);
        Assert.Equal(new JSONObject[] { null, null, null }, pages.Result);
        Assert.Contains("RunIdx:0; ErrMsg: stand-in: NotePrintService.GenerateJsonPage", pages.Message);
        Assert.Contains("RunIdx:1; ErrMsg: The NoteTemplate whose Id is T1, is not exist", pages.Message);
        Assert.Contains("RunIdx:2; ErrMsg: Not Support The PageItemType:PageItem", pages.Message);
    }

    [Fact]
    public void PrintDataIsReadForTheGivenIdsAndDynamicTextsTakeTheBillsValues()
    {
        var rows = (DynamicObjectCollection)Program.Call("IPrintService", "GetPrintDataByTemporaryTable",
            JArray.Parse("[{'FormId':'BOS_TestBill','SelectItems':[{'Key':'FBillNo'}]}, '2392, ,2391', 'FID', 1]"));
        Assert.Equal(new[] { "T23-1", "T23-2" }, rows.Select(r => (string)r["FBillNo"]).OrderBy(n => n));
        Assert.Null(Program.Call("IPrintService", "GetPrintDataByTemporaryTable", JArray.Parse("[{'FormId':'BOS_TestBill','SelectItems':[{'Key':'FBillNo'}]}, ' , ', 'FID', 1]")));

        object[] given;
        Program.Call("IPrintService", "RunDynamicItem", JArray.Parse("[[{'BusinessInfo':'BOS_TestBill','DataEntity':{'FBillNo':'T23-9'},'DynamicText':'No. {FBillNo}'}]]"), out given);
        Assert.Equal("No. T23-9", Assert.Single((List<PrintDynamicItem>)given[0]).DynamicResult);
        Assert.Throws<MissingMethodException>(() => Program.Call("IPrintService", "RunDynamicItem", JArray.Parse("[[{'DataEntity':{'FBillNo':'T23-9'},'DynamicText':'x'}]]")));
    }

    [Fact]
    public void ListReportsReadTheFirstRowOfTheColumnsTheFormKnows()
    {
        var data = (DataSet)Program.Call("IDevReportService", "GetListReportData", JArray.Parse("['BOS_TestBill',[{'Key':'FBillNo'}],'FBillNo',\"FBillNo LIKE 'T23-%'\"]"));
        Assert.Equal("T23-1", Assert.Single(data.Tables[0].Rows.Cast<DataRow>())[0]);
        Assert.Empty(((DataSet)Program.Call("IDevReportService", "GetListReportData", JArray.Parse("['BOS_TestBill',[{'Key':'FNoSuch'}],'','']"))).Tables);
    }

    [Fact]
    public void QuickLookupMatchesTheNumberPrefixUpToItsLimitAndRecentPicksKeepOneRowEach()
    {
        var found = (DynamicObjectCollection)Program.Call("IQueryService", "GetQuickLookupList", JArray.Parse("[{'FormId':'BOS_TestBill','KeyWord':'T23-%','start':1,'limit':1,'SqlParams':[]}, null]"));
        Assert.Equal("T23-1", Assert.Single(found)["FBillNo"]);
        Assert.Empty((DynamicObjectCollection)Program.Call("IQueryService", "GetQuickLookupList", JArray.Parse("[{'FormId':'BOS_TestBill','KeyWord':\"T23'%\",'start':1,'SqlParams':[]}, null]")));

        DBUtils.Execute(ctx, "DELETE FROM T_BOS_RECENTSELECTBASEDATA WHERE FBASEFORMID = 'T23_BD'");
        foreach (string time in new[] { "2026-01-01T10:00:00", "2026-01-01T11:00:00" })
        {
            Program.Call("IQueryService", "AddRecentSearchSelectData", JArray.Parse("[{'FID':'2301','MsterId':'2301','BaseFormId':'T23_BD','FormId':'','UserId':1,'UpdateTime':'" + time + "'}]"));
        }
        Assert.Equal("2301/ /11", DBUtils.ExecuteScalar<string>(ctx, "SELECT FID || '/' || FFORMID || '/' || EXTRACT(HOUR FROM FUPDATETIME) FROM T_BOS_RECENTSELECTBASEDATA WHERE FBASEFORMID = 'T23_BD'"));
        Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_BOS_RECENTSELECTBASEDATA WHERE FBASEFORMID = 'T23_BD'", 0));
    }

    [Fact]
    public void ViewsPermissionRowsAndReferencesOfTheBillAreGeneratedAndWrittenBack()
    {
        FormMetadata form = Form("BOS_TestBill");
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPEVIEW WHERE FID = 'T23_VIEW'; DELETE FROM T_META_OBJECTTYPEVIEW_L WHERE FID = 'T23_VIEW';"
            + " INSERT INTO T_META_OBJECTTYPEVIEW (FID, FDEPENDENCYOBJECTID, FBASEOBJECTID, FKERNELXML, FMODIFYDATE, FCOMPUTERINFO, FSUPPLIERNAME, FINHERITPATH) VALUES ('T23_VIEW', 'BOS_TestBill', 'BOS_TestBill', '<FormMetadata/>', '2026-01-01', 'pc', 's', '');"
            + " INSERT INTO T_META_OBJECTTYPEVIEW_L (FPKID, FID, FLOCALEID, FNAME) VALUES ('t23v', 'T23_VIEW', 2052, '视图')");
        var views = new BillMultiViewPIDService();
        var view = (BillMultiViews)Assert.Single(views.Generate(ctx, form, 0));
        Assert.Equal("pc", Assert.Single(view.Items).ComputerInfo);
        var names = (BillMultiViews_L)Assert.Single(views.Generate(ctx, form, 2052));
        Assert.Equal("t23v", Assert.Single(names.Items).PkId);
        DBUtils.Execute(ctx, "UPDATE T_META_OBJECTTYPEVIEW SET FCOMPUTERINFO = 'changed' WHERE FID = 'T23_VIEW'");
        views.ExecuteUpdate(ctx, view, true);
        Assert.Equal("pc", DBUtils.ExecuteScalar<string>(ctx, "SELECT FCOMPUTERINFO FROM T_META_OBJECTTYPEVIEW WHERE FID = 'T23_VIEW'"));
        // Written back as generated, the view's XML is wrapped for the pre-insert file: the row goes, so that the form's metadata still exports.
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPEVIEW WHERE FID = 'T23_VIEW'");

        var permissions = new ObjectTypePermissionPIDService();
        permissions.ExecuteUpdate(ctx, Assert.Single(permissions.Generate(ctx, form, 0)), true);
        Assert.Equal(" /1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FPERMISSIONOBJECTID || '/' || FVISIBLE FROM T_SEC_OBJECTTYPEPERMISSION WHERE FOBJECTTYPEID = 'BOS_TestBill'"));

        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPEREF WHERE FOBJECTTYPEID = 'BOS_TestBill'; INSERT INTO T_META_OBJECTTYPEREF (FOBJECTTYPEID, FREFOBJECTTYPEID) VALUES ('BOS_TestBill', 'T23_OLD')");
        var references = new ObjectTypeRefTablePIDService();
        var noReferences = (ObjectTypeRefTable)Assert.Single(references.Generate(ctx, form, 0));
        references.ExecuteUpdate(ctx, noReferences, true);
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_META_OBJECTTYPEREF WHERE FOBJECTTYPEID = 'BOS_TestBill'", -1));
    }

    [Fact]
    public void ABillWithoutAssistantComboOrBillTypeFieldsSeedsNoAssistantDataEnumsOrBillTypeNeeds()
    {
        FormMetadata form = Form("BOS_TestBill");
        Assert.Null(new AssistantDataPIDService().Generate(ctx, form, 0));
        Assert.Null(new EnumTypePIDService().Generate(ctx, form, 0));
        Assert.Null(new NeedTypeBillPIDService().Generate(ctx, form, 0));
    }

    [Fact]
    public void ImportedBillNumbersRaiseTheSerialOfTheFormsCodingRule()
    {
        const string clear = "DELETE FROM T_BAS_BILLCODES WHERE FRULEID = 'T23R'; DELETE FROM T_BAS_BILLCODERULEENTRY WHERE FRULEID = 'T23R'; DELETE FROM T_BAS_BILLCODERULE WHERE FRULEID = 'T23R';";
        DBUtils.Execute(ctx, clear + " INSERT INTO T_BAS_BILLCODERULE (FRULEID, FBILLFORMID, FISDEFAULT, FISAUTOBILLNO, FVERSION) VALUES ('T23R', 'BOS_TestBill', '1', '1', '1');"
            + " INSERT INTO T_BAS_BILLCODERULEENTRY (FENTRYID, FRULEID, FSEQ, FPROJECTTYPE, FLENGTH, FADDCHAR, FADDSTYLE, FCUTSTYLE, FPROJECTVALUE, FSEED, FINCREMENT, FSEPERATOR) VALUES"
            + " ('T23RA', 'T23R', 1, '4', 2, '', '0', '1', 'TB', 1, 1, ''), ('T23RB', 'T23R', 2, '10', 4, '0', '0', '1', '', 1, 1, '')");
        Program.Call("IInOutDataService", "UpdateMaxSerialNo", JArray.Parse("['BOS_TestBill',[{FBillNo:'TB0007'},{FBillNo:'TB0003'},{FBillNo:'XX0099'}]]"));
        Assert.Equal(7m, DBUtils.ExecuteScalar<decimal>(ctx, "SELECT FNUMMAX FROM T_BAS_BILLCODES WHERE FRULEID = 'T23R'", 0m));
        DBUtils.Execute(ctx, clear);
    }

    [Fact]
    public void ImportSheetsBecomeBillsWithTheirEntryRows()
    {
        var answer = (IDictionary<string, object>)Program.Call("IInOutDataService", "BuildDynamicFromDataSet", JArray.Parse("[{'Info':'BOS_TestBill','Source':{"
            + "'单据头(FBillHead)':[{'FRowNo':'1','FBillNo':'T23-IM','FNote':'imported'}],'明细(FEntity)':[{'FRowNo':'1','FParentRowNo':'1','FMaterialName':'m9','FQty':'4'}]}}, null]"));
        var result = (Kingdee.BOS.Core.DynamicForm.IOperationResult)answer["result"];
        var set = (Kingdee.BOS.Core.ExtendedDataEntitySet)answer["return"];
        Assert.Empty(result.OperateResult);
        DynamicObject bill = Assert.Single(set.FindByEntityKey("FBillHead")).DataEntity;
        Assert.Equal("T23-IM", bill["BillNo"]);
        Assert.Equal("m9", ((DynamicObjectCollection)bill["FEntity"])[0]["MaterialName"]);
    }

    [Fact]
    public void ImportSheetsWithoutTheHeaderSheetAreReported()
    {
        var answer = (IDictionary<string, object>)Program.Call("IInOutDataService", "BuildDynamicFromDataSet", JArray.Parse("[{'Info':'BOS_TestBill','Source':{"
            + "'明细(FEntity)':[{'FRowNo':'1','FParentRowNo':'1','FMaterialName':'m9','FQty':'4'}]}}, null]"));
        Assert.Null(answer["return"]);
        Assert.Equal("实体单据头为必录，不能为空！", Assert.Single(((Kingdee.BOS.Core.DynamicForm.IOperationResult)answer["result"]).OperateResult).Message);
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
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
            + " INSERT INTO T_TEST_BILLENTRY (FENTRYID, FID, FSEQ, FMATERIALNAME, FQTY) VALUES (23911, 2391, 1, 'm1', 2), (23921, 2392, 1, 'm2', 3)");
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
        var form = ((Kingdee.BOS.Core.Metadata.FormMetadata)Kingdee.BOS.Contracts.ServiceFactory.GetService<Kingdee.BOS.Contracts.IMetaDataService>(ctx)
            .Load(ctx, "BOS_TestBill", true)).BusinessInfo;
        var bill = new DynamicObject(form.GetDynamicObjectType());
        var entries = (DynamicObjectCollection)bill["FEntity"];
        foreach (string material in new[] { "m1", "" })
        {
            var entry = new DynamicObject(entries.DynamicCollectionItemPropertyType);
            entry["MaterialName"] = material;
            entries.Add(entry);
        }
        var set = new Kingdee.BOS.Core.ExtendedDataEntitySet();
        set.Parse(new[] { bill }, form);
        Kingdee.BOS.Core.DynamicForm.IOperationResult result = new Kingdee.BOS.Core.DynamicForm.OperationResult();
        Assert.False(new Kingdee.BOS.App.Core.InputOutput.InputOutputLib().CheckDynamicObject(set, form, ref result));
        Assert.Contains("FMaterialName", Assert.Single(result.OperateResult).Message);
    }

    [Fact]
    public void ImportSheetsWithBillNumbersOnlyInSomeRowsAreRefused()
    {
        var answer = (IDictionary<string, object>)Program.Call("IInOutDataService", "CheckDataTable",
            JArray.Parse("[{'Head(FBillHead)':[{FBillNo:'a'},{FBillNo:''}]},'BOS_TestBill',null]"));
        Assert.False((bool)answer["return"]);
        Assert.Equal("单据编号字段必须全部填写或者全部不填写！", Assert.Single(((Kingdee.BOS.Core.DynamicForm.IOperationResult)answer["result"]).OperateResult).Message);
    }
}

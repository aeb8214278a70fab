using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// The bill operation services on the test bill (tests/data/BOS_TestBill.sql), as the host resolves and calls them: the approval
// ones end at the workflow engine, which is not here, and every operation that runs stops at the licence check, where its tests begin behind it.
public class BillOperationTests
{
    private readonly Context ctx = Program.Start();

    public BillOperationTests()
    {
        DBUtils.Execute(ctx, TestBill("BOS_TestBill"));
    }

    // The test bill's script for form `id`, with `edits` (pairs of text and its replacement) made in it.
    private static string TestBill(string id, params string[] edits)
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(BillOperationTests).Assembly.CodeBase).LocalPath);
        string form = File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")).Replace("BOS_TestBill", id);
        for (int i = 0; i < edits.Length; i += 2)
        {
            form = form.Replace(edits[i], edits[i + 1]);
        }
        return "DELETE FROM T_META_OBJECTTYPE WHERE FID = '" + id + "'; DELETE FROM T_META_OBJECTTYPE_L WHERE FID = '" + id + "';" + form;
    }

    private static string Refusal(Action call)
    {
        Exception e = Assert.ThrowsAny<Exception>(call);
        return (e.InnerException ?? e).Message;
    }

    [Fact]
    public void ApprovalsWithoutAnOperationGoToTheWorkflowEngineAndWithOneStopAtTheLicence()
    {
        foreach (string[] call in new[] { new[] { "IAbortProcInstService", "Abort" }, new[] { "IAbortWithUnAuditProcInstService", "AbortWithUnAudit" }, new[] { "ICancelAssignService", "CancelAssign" } })
        {
            var result = (IOperationResult)Program.Call(call[0], call[1], JArray.Parse("['BOS_TestBill',[100001],'',null]"));
            Assert.False(result.IsSuccess);
            Assert.Contains("workflow engine is not reachable", result.OperateResult.Select(r => r.Message).Concat(result.ValidationErrors.Select(v => v.Message)).First());
        }
        Assert.Contains("licence", Refusal(() => Program.Call("IAbortProcInstService", "Abort", JArray.Parse("['BOS_TestBill',[100001],'Submit',null]"))));
    }

    [Fact]
    public void AuditNeedsTheAuditOperationAndBehindTheLicenceSetsItsPassStatusAndUnauditItsOwn()
    {
        Assert.Contains("未定义操作", Refusal(() => Program.Call("IAuditService", "Audit", JArray.Parse("['BOS_TestBill',[100001],null]"))));
        DBUtils.Execute(ctx, TestBill("BOP_Audit", "<OperationId>10</OperationId>", "<OperationId>1</OperationId>", "<ConvertStatusValue>C</ConvertStatusValue>", "<ConvertStatusValue>C</ConvertStatusValue><PassStatusValue>C</PassStatusValue>",
            "<FormOperation><Id>Delete</Id>", "<FormOperation><Id>UnAudit</Id><Key>UnAudit</Key><Operation>UnAudit</Operation><OperationId>26</OperationId><OperationName>反审核</OperationName>"
            + "<Parmeter type=\"StatusConvertItem\"><ConvertStatusKey>FDocumentStatus</ConvertStatusKey><ConvertStatusValue>D</ConvertStatusValue></Parmeter></FormOperation><FormOperation><Id>Delete</Id>")
            + "DELETE FROM T_TEST_BILL WHERE FID = 93611; INSERT INTO T_TEST_BILL (FID, FBILLNO, FDOCUMENTSTATUS) VALUES (93611, 'BOP3', 'B')");
        foreach (string[] step in new[] { new[] { "Audit", "1", "C" }, new[] { "UnAudit", "2", "D" } })
        {
            Licence.Behind(ctx, "BOP_Audit", step[0], () => Assert.Contains("licence does not allow the operation " + step[0] + " of BOP_Audit",
                Refusal(() => Program.Call("IAuditService", step[0], JArray.Parse("['BOP_Audit',[93611],null]")))), new SetStatus(ctx) { Paras = new List<object> { step[1], "" } }, 93611L);
            Assert.Equal(step[2], DBUtils.ExecuteScalar<string>(ctx, "SELECT FDOCUMENTSTATUS FROM T_TEST_BILL WHERE FID = 93611", null));
        }
    }

    [Fact]
    public void DraftAndOperationsThatDoNoWorkStopAtTheLicence()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_TEST_BILLENTRY WHERE FID IN (SELECT FID FROM T_TEST_BILL WHERE FBILLNO = 'BOP1'); DELETE FROM T_TEST_BILL WHERE FBILLNO = 'BOP1'");
        IOperationResult drafted = Licence.Behind(ctx, "BOS_TestBill", "TempSave", () => Assert.Contains("operation TempSave of BOS_TestBill",
            Refusal(() => Program.Call("IDraftService", "Draft", JArray.Parse("['BOS_TestBill',[{'FBillNo':'BOP1','FDocumentStatus':'A','FEntity':[{'FQty':1}]}],null,'Draft']")))), new Draft(ctx));
        // A draft is written as it is: its row has no material, which the save's rule would refuse.
        Assert.True(drafted.IsSuccess);
        Assert.Equal("A 1", DBUtils.ExecuteScalar<string>(ctx, "SELECT b.FDOCUMENTSTATUS || ' ' || e.FQTY::int FROM T_TEST_BILL b JOIN T_TEST_BILLENTRY e ON e.FID = b.FID WHERE b.FBILLNO = 'BOP1' AND e.FMATERIALNAME = ''", null));
        Assert.Contains("operation Submit of BOS_TestBill", Refusal(() => Program.Call("IDoNothingService", "DoNothing", JArray.Parse("['BOS_TestBill',[100001],'Submit',null]"))));
        Assert.Equal("没有数据需要处理。", Refusal(() => Program.Call("IDoNothingService", "DoNothingWithDataEntity", JArray.Parse("['BOS_TestBill',[],'Submit',null]"))));
    }

    [Fact]
    public void ABillIsSplitIntoACopyHoldingTheSplitQuantityUnlessNoQuantityIsSplittable()
    {
        DBUtils.Execute(ctx, TestBill("BOP_Disa", "<FormOperation><Id>Delete</Id>",
            "<FormOperation><Id>Disassembly</Id><Key>Disassembly</Key><Name>拆分</Name><Operation>Disassembly</Operation><OperationId>12</OperationId><OperationName>拆分</OperationName></FormOperation><FormOperation><Id>Delete</Id>"));
        var result = (IOperationResult)Program.Call("IDisassemblyService", "Disassembly", JArray.Parse("['BOP_Disa',{'FBillNo':'BOP2','FEntity':[{'FQty':2}]},null,'']"));
        Assert.False(result.IsSuccess);
        Assert.Equal("拆分失败，拆分数量字段都不可拆！", Assert.Single(result.ValidationErrors).Message);

        // The split test bill with the operation: of bill 93621, row 936211 splits 4 of its 10 off into a copy, row 936212 (nothing to split) stays.
        string dir = Path.GetDirectoryName(new Uri(typeof(BillOperationTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestSplitBill.sql")).Replace("BOS_TestSplitBill", "BOP_Split").Replace("</FormOperation></FormOperations>",
            "</FormOperation><FormOperation><Id>Disassembly</Id><Key>Disassembly</Key><Operation>Disassembly</Operation><OperationId>12</OperationId><OperationName>拆分</OperationName></FormOperation></FormOperations>")
            + "; DELETE FROM T_TEST_SPLITBILLENTRY WHERE FID = 93621 OR FSRCENTITYDISA LIKE '93621%'; DELETE FROM T_TEST_SPLITBILL WHERE FBILLNO = 'BOP4';"
            + " INSERT INTO T_TEST_SPLITBILL (FID, FBILLNO) VALUES (93621, 'BOP4'); INSERT INTO T_TEST_SPLITBILLENTRY (FENTRYID, FID, FSEQ, FQTY, FCTRLQTY) VALUES (936211, 93621, 1, 4, 10), (936212, 93621, 2, 0, 5)");
        BusinessInfo info = ((FormMetadata)new MetaDataService().Load(ctx, "BOP_Split", true)).BusinessInfo;
        DynamicObject bill = new ViewService().LoadSingle(ctx, 93621L, info.GetDynamicObjectType());
        var split = (List<DynamicObject>)typeof(DisassemblyService).GetMethod("DisassemblyDataEntity", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new DisassemblyService(), new object[] { info, bill });
        var op = new Disassembly(ctx);
        op.Initialize(info, "Disassembly");
        Assert.True(Licence.Behind(op, split.ToArray()).IsSuccess);
        Assert.Equal("BOP4 936211 6 ;BOP4 936212 0 ;BOP4 4 93621_936211", string.Join(";", DBUtils.ExecuteDataSet(ctx, "SELECT b.FBILLNO, e.FENTRYID, e.FQTY::int, e.FSRCENTITYDISA FROM T_TEST_SPLITBILL b"
            + " JOIN T_TEST_SPLITBILLENTRY e ON e.FID = b.FID WHERE b.FID = 93621 OR e.FSRCENTITYDISA LIKE '93621%' ORDER BY e.FSRCENTITYDISA, e.FENTRYID").Tables[0].Rows.Cast<DataRow>()
            .Select(r => r[0] + " " + (r[3].ToString() == "" ? r[1] + " " : "") + r[2] + " " + r[3])));

        // With a second split quantity in the entry, a row that the first moves in full still pairs with its own copy row.
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestSplitBill.sql")).Replace("BOS_TestSplitBill", "BOP_Split2").Replace("<QtyField>",
            "<DisassemblyQtyField><Id>FQty2</Id><Key>FQty2</Key><ElementType>41</ElementType><EntityKey>FEntity</EntityKey><FieldName>FQTY2</FieldName><PropertyName>Qty2</PropertyName>"
            + "<DisassemblyControlFieldAction>FCtrlQty2</DisassemblyControlFieldAction></DisassemblyQtyField><QtyField><Id>FCtrlQty2</Id><Key>FCtrlQty2</Key><ElementType>20</ElementType>"
            + "<EntityKey>FEntity</EntityKey><FieldName>FCTRLQTY2</FieldName><PropertyName>CtrlQty2</PropertyName></QtyField><QtyField>"));
        info = ((FormMetadata)new MetaDataService().Load(ctx, "BOP_Split2", true)).BusinessInfo;
        bill = new DynamicObject(info.GetDynamicObjectType());
        bill["Id"] = 93631L;
        foreach (var values in new[] { new object[] { 936311L, 4m, 4m, 1m, 5m }, new object[] { 936312L, 2m, 5m, 2m, 3m } })
        {
            var row = new DynamicObject(info.GetEntity("FEntity").DynamicObjectType);
            row["Id"] = values[0]; row["Qty"] = values[1]; row["CtrlQty"] = values[2]; row["Qty2"] = values[3]; row["CtrlQty2"] = values[4];
            ((DynamicObjectCollection)bill["FEntity"]).Add(row);
        }
        split = (List<DynamicObject>)typeof(DisassemblyService).GetMethod("DisassemblyDataEntity", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new DisassemblyService(), new object[] { info, bill });
        Assert.Equal("4 1 93631_936311;2 2 93631_936312", string.Join(";", ((DynamicObjectCollection)split[0]["FEntity"]).Select(r => (int)(decimal)r["Qty"] + " " + (int)(decimal)r["Qty2"] + " " + r["SrcEntityDisa"])));
        Assert.Equal("936312 3 1", string.Join(";", ((DynamicObjectCollection)bill["FEntity"]).Select(r => r["Id"] + " " + (int)(decimal)r["Qty"] + " " + (int)(decimal)r["Qty2"])));
    }
}

using System;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.DynamicForm;
using Newtonsoft.Json.Linq;
using Xunit;

// The bill operation services on the test bill (tests/data/BOS_TestBill.sql), as the host resolves and calls them: the approval
// ones end at the workflow engine, which is not here, and every operation that runs stops at the licence check.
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
    public void AuditNeedsTheAuditOperationAndThenStopsAtTheLicence()
    {
        Assert.Contains("未定义操作", Refusal(() => Program.Call("IAuditService", "Audit", JArray.Parse("['BOS_TestBill',[100001],null]"))));
        DBUtils.Execute(ctx, TestBill("BOP_Audit", "<OperationId>10</OperationId>", "<OperationId>1</OperationId>"));
        Assert.Contains("licence does not allow the operation Audit of BOP_Audit", Refusal(() => Program.Call("IAuditService", "Audit", JArray.Parse("['BOP_Audit',[100001],null]"))));
    }

    [Fact]
    public void DraftAndOperationsThatDoNoWorkStopAtTheLicence()
    {
        Assert.Contains("operation TempSave of BOS_TestBill", Refusal(() => Program.Call("IDraftService", "Draft", JArray.Parse("['BOS_TestBill',[{'FBillNo':'BOP1'}],null,'Draft']"))));
        Assert.Contains("operation Submit of BOS_TestBill", Refusal(() => Program.Call("IDoNothingService", "DoNothing", JArray.Parse("['BOS_TestBill',[100001],'Submit',null]"))));
        Assert.Equal("没有数据需要处理。", Refusal(() => Program.Call("IDoNothingService", "DoNothingWithDataEntity", JArray.Parse("['BOS_TestBill',[],'Submit',null]"))));
    }

    [Fact]
    public void ABillWithNoSplittableQuantityIsNotDisassembled()
    {
        DBUtils.Execute(ctx, TestBill("BOP_Disa", "<FormOperation><Id>Delete</Id>",
            "<FormOperation><Id>Disassembly</Id><Key>Disassembly</Key><Name>拆分</Name><Operation>Disassembly</Operation><OperationId>12</OperationId><OperationName>拆分</OperationName></FormOperation><FormOperation><Id>Delete</Id>"));
        var result = (IOperationResult)Program.Call("IDisassemblyService", "Disassembly", JArray.Parse("['BOP_Disa',{'FBillNo':'BOP2','FEntity':[{'FQty':2}]},null,'']"));
        Assert.False(result.IsSuccess);
        Assert.Equal("拆分失败，拆分数量字段都不可拆！", Assert.Single(result.ValidationErrors).Message);
    }
}

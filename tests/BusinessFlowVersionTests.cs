using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.BusinessFlow.ServiceArgs;
using Newtonsoft.Json.Linq;
using Xunit;

// Flow charts and their versions (tests/data/BOS_TestFlow.sql) as the flow services read, check and switch them: the flow BFT_PROC, its
// published version BFT_VER1 (test bill → target bill) and BFT_VER2, which goes on from the target bill.
public class BusinessFlowVersionTests
{
    private readonly Context ctx = Program.Start();

    public BusinessFlowVersionTests()
    {
        string dir = Path.Combine(Path.GetDirectoryName(new Uri(typeof(BusinessFlowVersionTests).Assembly.CodeBase).LocalPath), "data");
        foreach (string file in new[] { "BOS_TestBill.sql", "BOS_TestPush.sql", "BOS_TestFlow.sql" })
        {
            DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, file)));
        }
    }

    [Fact]
    public void AVersionIsReadWithItsChartAndItsDraftsDesignerModel()
    {
        var version = (BusinessFlowVersionMetadata)Program.Call("IBusinessFlowService", "LoadFlowVersionMetadata", JArray.Parse("['BFT_VER1']"));
        Assert.Equal("BFT_PROC", version.ProcDefId);
        Assert.Equal("N2", version.Flow.Lines.Single().TargetNodeId);
        var model = (BusinessflowModel)Program.Call("IBusinessFlowService", "GetDummyModel", JArray.Parse("['BFT_PROC','BFT_VER1']"));
        Assert.Equal("BFT001", model.Number);
        Assert.Equal(DBUtils.ExecuteScalar<string>(ctx, "SELECT FNAME FROM T_META_OBJECTTYPE_L WHERE FID = 'BOS_TestBill' AND FLOCALEID = 2052", ""), model.ObjectTypeName);
        Assert.Contains("<FormId>BOS_TestTgtBill</FormId>", model.KernelXml);
        Assert.Equal("BOS_TestBill", Program.Call("IBusinessFlowService", "GetFlowVersionEntryFormId", JArray.Parse("['BFT_VER1']")));
    }

    [Fact]
    public void TheFlowsLinkingTwoBillsAndThoseMadePublicForABillAreFound()
    {
        var flows = (Dictionary<FlowElement, List<LineElement>>)Program.Call("IBusinessFlowService", "LoadALinkToBFlows", JArray.Parse("['BOS_TestBill','BOS_TestTgtBill']"));
        Assert.Equal(1, flows.Single(f => f.Key.Id == "BFT_VER1").Value.Single().LineId);
        Assert.Contains("BFT_VER1", (List<string>)Program.Call("IBusinessFlowService", "GetBusinessFlow", JArray.Parse("['BOS_TestBill','',false]")));
    }

    [Fact]
    public void ADesignIsCheckedForLinesWithoutAConversionRule()
    {
        string chart = "<FlowElement><Nodes><BillNodeElement><NodeId>N1</NodeId><FormId>BOS_TestBill</FormId></BillNodeElement><BillNodeElement><NodeId>N2</NodeId><FormId>BOS_TestTgtBill</FormId></BillNodeElement>"
            + "<BillNodeElement><NodeId>N3</NodeId><FormId>BOS_TestBill</FormId></BillNodeElement></Nodes><Lines><LineElement><LineId>1</LineId><SourceNodeId>N1</SourceNodeId><TargetNodeId>N2</TargetNodeId></LineElement>"
            + "<LineElement><LineId>2</LineId><SourceNodeId>N2</SourceNodeId><TargetNodeId>N3</TargetNodeId></LineElement></Lines></FlowElement>";
        var messages = (string[])Program.Call("IBusinessFlowService", "ValidateConvert", new JArray(new JObject { ["Id"] = "BFT_CHECK", ["KernelXml"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(chart)) }));
        Assert.Contains("不存在转换关系", Assert.Single(messages));
    }

    [Fact]
    public void RunningInstancesMoveToAVersionWhereTheirLastBillGoesOn()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BF_INSTANCE WHERE FINSTANCEID IN ('BFTI1', 'BFTI2'); DELETE FROM T_BF_INSTANCEENTRY WHERE FINSTANCEID IN ('BFTI1', 'BFTI2');"
            + " DELETE FROM T_BF_TABLEDEFINE WHERE FFORMID IN ('BOS_TestBill', 'BOS_TestTgtBill') OR FTABLENAME IN ('T_TEST_BILLENTRY', 'T_TEST_TGTBILLENTRY');"
            + " INSERT INTO T_BF_TABLEDEFINE VALUES (93211, 'BOS_TestBill', 'FEntity', 'T_TEST_BILLENTRY', 'T_TEST_BILLENTRY', 5011), (93212, 'BOS_TestTgtBill', 'FEntity', 'T_TEST_TGTBILLENTRY', 'T_TEST_TGTBILLENTRY', 5012);"
            + " INSERT INTO T_BF_INSTANCE VALUES ('BFTI1', 'BFT_VER1', '100001', 'BFTI1', 'A', 'BOS_TestBill', 100001, 'SRC001', NOW()), ('BFTI2', 'BFT_VER2', '100002', 'BFTI2', 'A', 'BOS_TestBill', 100002, 'SRC002', NOW());"
            + " INSERT INTO T_BF_INSTANCEENTRY VALUES ('BFTR0', 'BFTI1', 0, '', 0, 'T_TEST_BILLENTRY', 100011, '1', NOW(), 0), ('BFTR1', 'BFTI1', 1, 'T_TEST_BILLENTRY', 100011, 'T_TEST_TGTBILLENTRY', 93221, '0', NOW(), 0),"
            + " ('BFTR2', 'BFTI2', 0, '', 0, 'T_TEST_BILLENTRY', 100021, '1', NOW(), 0)");
        new Kingdee.BOS.App.Core.BusinessDataService().ClearCache("Kingdee.BOS.App.Core.BusinessFlow.BusinessFlowMetadataReader", ctx.DBId, new List<string> { "TableDefineCollection" });
        var result = (ChangeInstancesVersionResult)Program.Call("IBusinessFlowDataService", "ChangeInstancesVersion", JArray.Parse("[{OldFlowId:'BFT_VER1',NewFlowId:'BFT_VER2',InstanceIds:['BFTI1','BFTI2']}]"));
        Assert.Equal(new[] { "测试目标单.明细.93221:成功！", "实例的流程图版本不一致" }, result.OperateResult.Where(r => !r.Message.EndsWith("：")).Select(r => r.Message));
        Assert.Equal("BFTI1 C,BFTI2 A", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FINSTANCEID || ' ' || FSTATUS, ',' ORDER BY FINSTANCEID) FROM T_BF_INSTANCE WHERE FINSTANCEID IN ('BFTI1', 'BFTI2')", ""));
        var error = Assert.ThrowsAny<Exception>(() => Program.Call("IBusinessFlowDataService", "ChangeInstancesVersion", JArray.Parse("[{OldFlowId:'BFT_VER1',NewFlowId:'',InstanceIds:['BFTI1']}]")));
        Assert.Contains("新流程图版本需要指定", (error.InnerException ?? error).Message);
    }
}

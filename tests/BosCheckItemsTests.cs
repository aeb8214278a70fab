using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.BosCheck.Dto;
using Newtonsoft.Json.Linq;
using Xunit;

// The check items of a metadata check task (IMetadataCheckService.BeginCheck) run once on the test bill made into T22_Chk with
// findings for them: a second field on the note's column, the note longer than its column, two overlapping controls, a rule
// whose precondition divides by a field, and the sample check plug-in of this library.
public class BosCheckTask
{
    public readonly string TaskId;
    public readonly List<Tuple<string, int, string>> Details = new List<Tuple<string, int, string>>();

    public BosCheckTask()
    {
        Context ctx = Program.Start();
        string dir = Path.GetDirectoryName(new Uri(typeof(BosCheckTask).Assembly.CodeBase).LocalPath);
        string form = File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")).Replace("BOS_TestBill", "T22_Chk")
            .Replace("<PropertyName>Note</PropertyName>", "<PropertyName>Note</PropertyName><Editlen>500</Editlen></TextField>"
                + "<TextField><Id>FNote2</Id><Key>FNote2</Key><Name>备注二</Name><ElementType>1</ElementType><EntityKey>FBillHead</EntityKey><FieldName>FNOTE</FieldName><PropertyName>Note2</PropertyName>")
            .Replace("</Validations></FormOperation>", "<ConditionValidation><Id>Div</Id><Key>Div</Key><Description>除法</Description><EntityKey>FEntity</EntityKey><PreCondition>FQty / FPrice &gt; 1</PreCondition><Express>FQty &gt; 0</Express></ConditionValidation></Validations></FormOperation>")
            .Replace("</FormOperations>", "</FormOperations><MetadataCheckPlugIns><PlugIn><Id>Demo</Id><ClassName>Kingdee.BOS.App.Core.BosCheck.MetadataCheck.MetadataBosCheckDemoPlugIn,Kingdee.BOS.App.Core</ClassName><IsEnabled>true</IsEnabled></PlugIn></MetadataCheckPlugIns>")
            .Replace("</FormAppearance>", "</FormAppearance><TextFieldAppearance><Id>FNote</Id><Key>FNote</Key><Caption>备注</Caption><EntityKey>FBillHead</EntityKey><Left>10</Left><Top>10</Top><Width>200</Width><Height>20</Height></TextFieldAppearance>"
                + "<TextFieldAppearance><Id>FNote2</Id><Key>FNote2</Key><Caption>备注二</Caption><EntityKey>FBillHead</EntityKey><Left>100</Left><Top>15</Top><Width>200</Width><Height>20</Height></TextFieldAppearance>");
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T22_Chk'; DELETE FROM T_META_OBJECTTYPE_L WHERE FID = 'T22_Chk';" + form);
        var started = (ResponseDto)Program.Call("IMetadataCheckService", "BeginCheck", JArray.Parse("[{CheckTypeList:[1,2,3],PriorityList:[1,2,3],ObjectList:{'T22_Chk':'检查单据'}}]"));
        TaskId = started.Msg;
        Stopwatch watch = Stopwatch.StartNew();
        while ("012".Contains(DBUtils.ExecuteScalar<string>(ctx, "SELECT FSTATUS FROM T_BOS_CHECKTASK WHERE FID = @FID", "", new SqlParam("@FID", KDDbType.String, TaskId)))
            && watch.ElapsedMilliseconds < 60000)
        {
            Thread.Sleep(200);
        }
        using (var reader = DBUtils.ExecuteReader(ctx, "SELECT e.FCHECKITEMID, d.FCHECKRESULTTYPE, d.FMESSAGE FROM T_BOS_CHECKTASKDETAIL d JOIN T_BOS_CHECKTASKENTRY e ON d.FENTRYID = e.FENTRYID"
            + " WHERE e.FID = @FID AND d.FMESSAGE IS NOT NULL", new SqlParam("@FID", KDDbType.String, TaskId)))
        {
            while (reader.Read())
            {
                Details.Add(Tuple.Create(reader.GetString(0), reader.GetInt32(1), reader.GetString(2)));
            }
        }
    }

    public IEnumerable<Tuple<int, string>> Of(string item)
    {
        return Details.Where(d => d.Item1 == "BOS_" + item).Select(d => Tuple.Create(d.Item2, d.Item3));
    }
}

public class BosCheckItemsTests : IClassFixture<BosCheckTask>
{
    private readonly BosCheckTask task;

    public BosCheckItemsTests(BosCheckTask task)
    {
        this.task = task;
    }

    [Fact]
    public void AQuantityWithoutItsUnitIsReported()
    {
        Assert.Contains(task.Of("QtyFieldBosCheck"), r => r.Item2.StartsWith("以下字段的【关联单位】属性为空") && r.Item2.Contains("数量(FQty)"));
    }

    [Fact]
    public void TwoFieldsOnOneColumnAreReported()
    {
        Assert.Contains(task.Of("FieldNameUniqueBosCheck"), r => r.Item2.StartsWith("以下字段的字段名都被设置成【FNOTE】") && r.Item2.Contains("备注二"));
    }

    [Fact]
    public void OverlappingControlsAreReported()
    {
        Assert.Contains(task.Of("ControlPositionBosCheck"), r => r.Item2.Contains("[备注FNote、备注二FNote2]  存在位置重叠"));
    }

    [Fact]
    public void APreconditionDividingByAFieldNeverComparedWithZeroIsAnError()
    {
        Assert.Contains(task.Of("ExpressionDivideByZeroBosCheck"), r => r.Item2.Contains("的校验规则【除法】的前置条件【FQty / FPrice > 1】存在除零风险"));
    }

    [Fact]
    public void AFormWithoutItsListObjectIsReported()
    {
        Assert.Contains(task.Of("FormBosCheck"), r => r.Item2 == "序事簿业务对象未设置，将导致列表功能无法正常使用。");
    }

    // The domain models register this library's metadata service classes, not the client's model and view classes.
    [Fact]
    public void DomainModelClassesOtherThanTheRegisteredOnesAreReported()
    {
        var found = task.Of("DomainModelRegisterClassBosCheck").Select(r => r.Item2).ToList();
        Assert.Contains("领域模型【单据】的注册插件类【ModelClass】Kingdee.BOS.Model.Bill.BillModel,Kingdee.BOS.Model被篡改为。", found);
        Assert.DoesNotContain(found, m => m.Contains("【MetadataServiceClass】"));
    }

    [Fact]
    public void ATextLongerThanItsColumnIsCritical()
    {
        Assert.Contains(task.Of("FieldLengthBosCheck"), r => r.Item2.Contains("备注(FNote).编辑长度：500，数据库长度：255"));
    }

    [Fact]
    public void TheFormsCheckPlugInsRunAndTheirFindingsAreRepaired()
    {
        Assert.Contains(task.Of("MetadataCheckPlugInBosCheck"), r => r.Item2 == "测试通过");
        var repaired = (AutoRepairResponseDto)Program.Call("IMetadataCheckService", "AutoRepair", new JArray(task.TaskId, null));
        Assert.Equal(1, repaired.RepairedCount);
    }
}

// The primary-key check of the five main base data (SequenceUniqueBosCheck) run on the customers: one id in two of their tables.
public class SequenceUniqueBosCheckTests
{
    [Fact]
    public void AnIdInTwoBaseDataTablesIsReported()
    {
        Context ctx = Program.Start();
        DBUtils.Execute(ctx, "DELETE FROM T_BD_MATERIAL WHERE FMATERIALID = 993001; DELETE FROM T_BD_CUSTOMER WHERE FCUSTID = 993001; DELETE FROM T_BD_SUPPLIER WHERE FSUPPLIERID = 993002;"
            + " DELETE FROM T_HR_EMPINFO WHERE FID = 993003; DELETE FROM T_BD_DEPARTMENT WHERE FDEPTID = 993004;"
            + " INSERT INTO T_BD_MATERIAL (FMATERIALID, FNUMBER) VALUES (993001, 'M993'); INSERT INTO T_BD_CUSTOMER (FCUSTID, FNUMBER) VALUES (993001, 'C993');"
            + " INSERT INTO T_BD_SUPPLIER (FSUPPLIERID, FNUMBER) VALUES (993002, 'S993'); INSERT INTO T_HR_EMPINFO (FID, FNUMBER) VALUES (993003, 'E993');"
            + " INSERT INTO T_BD_DEPARTMENT (FDEPTID, FNUMBER) VALUES (993004, 'D993')");
        var started = (ResponseDto)Program.Call("IMetadataCheckService", "BeginCheck", JArray.Parse("[{CheckTypeList:[2],PriorityList:[3],ObjectList:{'BD_Customer':'客户'}}]"));
        Stopwatch watch = Stopwatch.StartNew();
        while ("012".Contains(DBUtils.ExecuteScalar<string>(ctx, "SELECT FSTATUS FROM T_BOS_CHECKTASK WHERE FID = @FID", "", new SqlParam("@FID", KDDbType.String, started.Msg)))
            && watch.ElapsedMilliseconds < 60000)
        {
            Thread.Sleep(200);
        }
        string found = DBUtils.ExecuteScalar<string>(ctx, "SELECT d.FMESSAGE FROM T_BOS_CHECKTASKDETAIL d JOIN T_BOS_CHECKTASKENTRY e ON d.FENTRYID = e.FENTRYID"
            + " WHERE e.FID = @FID AND e.FCHECKITEMID = 'BOS_SequenceUniqueBosCheck' AND d.FMESSAGE LIKE '主键值[993001]%'", "", new SqlParam("@FID", KDDbType.String, started.Msg));
        Assert.Contains("主键值[993001]在以下表中的主键中存在：T_BD_MATERIAL:FMATERIALID,T_BD_CUSTOMER:FCUSTID", found);
    }
}

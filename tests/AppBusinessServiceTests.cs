using System;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// Form business services as an operation runs them: its Excute refuses at the licence check before it prepares
// them, so these runs begin behind it, with the steps Excute takes after the check, on test forms whose operation names the service.
public class AppBusinessServiceTests
{
    private readonly Context ctx = Program.Start();
    private static readonly string Dir = Path.GetDirectoryName(new Uri(typeof(AppBusinessServiceTests).Assembly.CodeBase).LocalPath);

    private BusinessInfo Form(string id, string sql)
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = '" + id + "'; DELETE FROM T_META_OBJECTTYPE_L WHERE FID = '" + id + "';" + sql);
        return ((FormMetadata)ServiceFactory.GetService<IMetaDataService>(ctx).Load(ctx, id, true)).BusinessInfo;
    }

    [Fact]
    public void AuditPushesTheBillByItsRuleUpToTheTargetsSaveTheLicenceRefusesAndNoOtherSourceIsPushed()
    {
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(Dir, "data", "BOS_TestBill.sql")) + ";" + File.ReadAllText(Path.Combine(Dir, "data", "BOS_TestPush.sql")) + "; DELETE FROM T_META_CONVERTRULE WHERE FSOURCEFORMID = 'T39_Bill';"
            + " INSERT INTO T_META_CONVERTRULE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FSOURCEFORMID, FTARGETFORMID, FSTATUS, FISDEFAULT, FKERNELXML)"
            + " SELECT 'T39_Rule', FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, 'T39_Bill', FTARGETFORMID, FSTATUS, FISDEFAULT,"
            + " REPLACE(REPLACE(FKERNELXML, 'BOS_TestBill-BOS_TestTgtBill', 'T39_Rule'), 'BOS_TestBill', 'T39_Bill') FROM T_META_CONVERTRULE WHERE FID = 'BOS_TestBill-BOS_TestTgtBill'");
        // The target's key sequences, which the push would otherwise first create inside the operation's transaction, out of sight of its
        // suppressed draw (a deployed form has them).
        new[] { "T_TEST_TGTBILL", "T_TEST_TGTBILLENTRY", "T_TEST_TGTBILLENTRY_LK" }.ToList().ForEach(t => new SequenceReader(ctx).GetSequence<long>(t, 1).ToList());
        Func<string, string, Exception> audit = (id, source) =>
        {
            BusinessInfo bill = Form(id, File.ReadAllText(Path.Combine(Dir, "data", "BOS_TestBill.sql")).Replace("BOS_TestBill", id).Replace("<OperationName>审核</OperationName>",
                "<OperationName>审核</OperationName><AppBusinessService><AutoPushBusinessServiceMeta><Id>T39Push</Id><ClassName>Kingdee.BOS.App.Core.AppBusinessService.AutoPushService,Kingdee.BOS.App.Core</ClassName>"
                + "<RealSourceFormId>" + source + "</RealSourceFormId><TargetFormId>BOS_TestTgtBill</TargetFormId><ConvertRuleKey>T39_Rule</ConvertRuleKey></AutoPushBusinessServiceMeta></AppBusinessService>"));
            var op = new DoNothing(ctx);
            op.Initialize(bill, "Audit");
            Exception e = Assert.ThrowsAny<Exception>(() => Licence.Behind(op, new BusinessDataReader(ctx).Load(new object[] { 100001L }, bill.GetDynamicObjectType())));
            return e.InnerException ?? e;
        };
        Assert.Contains("The licence does not allow the operation Save of BOS_TestTgtBill", audit("T39_Bill", "T39_Bill").Message);
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_TEST_TGTBILL", 0));
        Assert.Contains("自动下推服务配置的源单与本单不一致", audit("T39_Other", "T39_Bill").Message);
        // The push defined the copies' flow tables on the test bill's own table: a second definition of one table doubles what the flow's backup moves.
        DBUtils.Execute(ctx, "DELETE FROM T_BF_TABLEDEFINE WHERE FFORMID LIKE 'T39%'");
    }

    [Fact]
    public void SavingBaseDataClearsItFromTheCacheOfTheItemClassFieldsThatReferToIt()
    {
        BusinessInfo referring = Form("T40_Ref", "INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('T40_Ref', 100, 'BOS', '1', '1', 0,"
            + " '<FormMetadata><Id>T40_Ref</Id><ModelTypeId>100</ModelTypeId><BusinessInfo><Elements><Form><Id>T40_Ref</Id><Key>T40_Ref</Key><ElementType>100</ElementType><PkFieldName>FID</PkFieldName></Form>"
            + "<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key><ElementType>34</ElementType><TableName>T_T40_REF</TableName><EntryPkFieldName>FID</EntryPkFieldName></HeadEntity>"
            + "<ItemClassTypeField><Id>FItemType</Id><Key>FItemType</Key><EntityKey>FBillHead</EntityKey><FieldName>FITEMTYPE</FieldName><PropertyName>ItemType</PropertyName><ViewName>V_T40</ViewName>"
            + "<RefBaseDataList><LookUpObject><FormId>T40_Base</FormId></LookUpObject></RefBaseDataList></ItemClassTypeField>"
            + "<ItemClassField><Id>FItem</Id><Key>FItem</Key><EntityKey>FBillHead</EntityKey><FieldName>FITEM</FieldName><PropertyName>Item</PropertyName><ControlFieldKey>FItemType</ControlFieldKey></ItemClassField>"
            + "</Elements></BusinessInfo></FormMetadata>')");
        var type = ((ItemClassField)referring.GetField("FItem")).RefFormDynamicObjectType;
        var cached = new DynamicObject(type);
        cached["Id"] = 4001L;
        object left;
        using (var cache = new DataEntityCacheManager(ctx, type))
        {
            cache.PutCache(cached);
            Assert.True(cache.TryGetFromCache(4001L, out left));
        }
        BusinessInfo baseData = Form("T40_Base", File.ReadAllText(Path.Combine(Dir, "data", "BOS_TestGroupBase.sql")).Replace("BOS_TestGroupBase", "T40_Base").Replace("</NumberFieldKey></Form>",
            "</NumberFieldKey><FormOperations><FormOperation><Id>Save</Id><Key>Save</Key><Operation>Save</Operation><OperationId>8</OperationId><OperationName>保存</OperationName><AppBusinessService>"
            + "<ClearItemClassCacheBusinessServiceMeta><Id>T40Clear</Id><ClassName>Kingdee.BOS.App.Core.AppBusinessService.ClearItemClassCache,Kingdee.BOS.App.Core</ClassName>"
            + "<ReferenceObjectTypes><ReferenceObjectType><ObjectTypeId>T40_Ref</ObjectTypeId></ReferenceObjectType></ReferenceObjectTypes></ClearItemClassCacheBusinessServiceMeta></AppBusinessService>"
            + "</FormOperation></FormOperations></Form>"));
        var save = new DoNothing(ctx);
        save.Initialize(baseData, "Save");
        var saved = new DynamicObject(baseData.GetDynamicObjectType());
        saved["Id"] = 4001L;
        Assert.True(Licence.Behind(save, new[] { saved }).IsSuccess);
        using (var cache = new DataEntityCacheManager(ctx, type))
        {
            Assert.False(cache.TryGetFromCache(4001L, out left));
        }
    }
}

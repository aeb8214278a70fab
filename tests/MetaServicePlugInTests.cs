using System;
using System.IO;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata;
using Xunit;

// The metadata service plug-ins of the model types (T_MDL_DOMAINMODETYPE) as forms, print templates and conversion rules load, save and delete,
// on copies of the test bill.
public class MetaServicePlugInTests
{
    private readonly Context ctx = Program.Start();

    private void Form(string id, string table, params string[] edits)
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(MetaServicePlugInTests).Assembly.CodeBase).LocalPath);
        string form = File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")).Replace("BOS_TestBill", id).Replace(">T_TEST_BILL<", ">" + table + "<");
        for (int i = 0; i < edits.Length; i += 2)
        {
            form = form.Replace(edits[i], edits[i + 1]);
        }
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = '" + id + "'; DELETE FROM T_META_OBJECTTYPE_L WHERE FID = '" + id + "';" + form);
    }

    [Fact]
    public void TheBillNumberIsNotRequiredOnceTheFormHasADefaultCodeRule()
    {
        Form("T22_M1", "T_TEST_BILL", "<PropertyName>BillNo</PropertyName>", "<PropertyName>BillNo</PropertyName><MustInput>1</MustInput>");
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_BILLCODERULE WHERE FBILLFORMID = 'T22_M1'; INSERT INTO T_BAS_BILLCODERULE (FRULEID, FBILLFORMID, FISDEFAULT) VALUES ('t22m1', 'T22_M1', '1')");
        Assert.Equal(0, ((FormMetadata)new MetaDataService().Load(ctx, "T22_M1", true)).BusinessInfo.GetBillNoField().MustInput);
    }

    [Fact]
    public void ADeletedFormTakesItsBillTypesAndCodeRulesAlong()
    {
        Form("T22_Del", "T_TEST_BILL");
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_BILLTYPE WHERE FBILLTYPEID = 't22bt'; DELETE FROM T_BAS_BILLCODERULE WHERE FRULEID = 't22r';"
            + " INSERT INTO T_BAS_BILLTYPE (FBILLTYPEID, FBILLFORMID) VALUES ('t22bt', 'T22_Del'); INSERT INTO T_BAS_BILLCODERULE (FRULEID, FBILLFORMID) VALUES ('t22r', 'T22_Del')");
        new MetaDataService().Delete(ctx, "T22_Del", null);
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_BILLTYPE WHERE FBILLTYPEID = 't22bt'", 0)
            + DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_BILLCODERULE WHERE FRULEID = 't22r'", 0));
    }

    [Fact]
    public void ABaseDataFormTakesTheStrategyTypeOfItsBaseDataType()
    {
        Form("T22_B4", "T_TEST_BILL", "'T22_B4', 100,", "'T22_B4', 400,", "<ModelTypeId>100</ModelTypeId>", "<ModelTypeId>400</ModelTypeId>",
            "<ElementType>100</ElementType><PkFieldName>FID</PkFieldName>", "<ElementType>400</ElementType><PkFieldName>FID</PkFieldName><IsBaseDataTypeControl>true</IsBaseDataTypeControl>");
        DBUtils.Execute(ctx, "DELETE FROM T_META_BASEDATATYPE WHERE FBASEDATATYPEID = 't22b4'; INSERT INTO T_META_BASEDATATYPE (FBASEDATATYPEID, FNUMBER, FSTRATEGYTYPE) VALUES ('t22b4', 'T22_B4', '2')");
        Assert.Equal(2, ((FormMetadata)new MetaDataService().Load(ctx, "T22_B4", true)).BusinessInfo.GetForm().StrategyType);
    }

    [Fact]
    public void ASavedBaseDataFormRecordsItsBaseDataTypeUnderItsId()
    {
        Form("T22_B5", "T_TEST_BILL", "'T22_B5', 100,", "'T22_B5', 400,", "<ModelTypeId>100</ModelTypeId>", "<ModelTypeId>400</ModelTypeId>",
            "<ElementType>100</ElementType><PkFieldName>FID</PkFieldName>", "<ElementType>400</ElementType><PkFieldName>FID</PkFieldName><IsBaseDataTypeControl>true</IsBaseDataTypeControl>");
        DBUtils.Execute(ctx, "DELETE FROM T_META_BASEDATATYPE WHERE FBASEDATATYPEID = 'T22_B5'; DELETE FROM T_META_BASEDATATYPE_L WHERE FBASEDATATYPEID = 'T22_B5'");
        Kingdee.BOS.App.Host.Program.Call("IMetaDataService", "Save", new Newtonsoft.Json.Linq.JArray("T22_B5"));
        Assert.Equal("T22_B5|1|2|测试单据", DBUtils.ExecuteScalar<string>(ctx, "SELECT t.FNUMBER || '|' || t.FSTRATEGYTYPE || '|' || t.FDATATYPE || '|' || l.FNAME FROM T_META_BASEDATATYPE t"
            + " JOIN T_META_BASEDATATYPE_L l ON l.FBASEDATATYPEID = t.FBASEDATATYPEID AND l.FLOCALEID = 2052 WHERE t.FBASEDATATYPEID = 'T22_B5'", null));
    }

    [Fact]
    public void AFormsFunctionInterfacesAreStoredWhenNoneAreYet()
    {
        Form("T22_F6", "T_TEST_BILL");
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTFUNCINTERFACEENTRY WHERE FID = 'T22_F6'; DELETE FROM T_META_OBJECTFUNCINTERFACE WHERE FID = 'T22_F6'");
        var meta = (FormMetadata)new MetaDataService().Load(ctx, "T22_F6", false);
        meta.BusinessInfo.GetForm().FuncInterfaces = new Kingdee.BOS.Core.Metadata.FormElement.ObjectFuncInterfaces { Items = { new Kingdee.BOS.Core.Metadata.FormElement.ObjectFuncInterfaceItem { FuncId = 7 } } };
        new MetaDataService().Save(ctx, meta);
        Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_META_OBJECTFUNCINTERFACEENTRY WHERE FID = 'T22_F6' AND FFUNCID = 7", 0));
        // Saved again with the interfaces it was loaded with, the form keeps one entry of each.
        new MetaDataService().Save(ctx, (FormMetadata)new MetaDataService().Load(ctx, "T22_F6", false));
        Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_META_OBJECTFUNCINTERFACEENTRY WHERE FID = 'T22_F6' AND FFUNCID = 7", 0));
    }

    [Fact]
    public void APrintTemplateNamedAsAnotherOfTheSameFormIsNotSaved()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID IN ('T22_NoteA', 'T22_NoteB'); DELETE FROM T_META_OBJECTTYPE_L WHERE FID IN ('T22_NoteA', 'T22_NoteB');"
            + " INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FBASEOBJECTID, FKERNELXML) VALUES ('T22_NoteA', 600, 'BOS', '1', '1', 0, 'T22_Bill', '<NotePrintMetadata/>');"
            + " INSERT INTO T_META_OBJECTTYPE_L (FID, FLOCALEID, FNAME) VALUES ('T22_NoteA', 2052, '发货单模板')");
        var note = new Kingdee.BOS.Core.NotePrint.NotePrintMetadata { Id = "T22_NoteB", ModelTypeId = 600, BaseObjectId = "T22_Bill" };
        note.Name[2052] = "发货单模板";
        var refused = Assert.ThrowsAny<Exception>(() => new MetaDataService().Save(ctx, note));
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T22_NoteA'");
        Assert.Contains("当前套打模板名称[发货单模板]与套打模板[发货单模板](T22_NoteA)名称重复(2052)", refused.Message);
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_META_OBJECTTYPE WHERE FID = 'T22_NoteB'", 0));
    }

    [Fact]
    public void AConversionRuleWithoutItsTargetIsNotSaved()
    {
        var refused = Assert.Throws<System.Reflection.TargetInvocationException>(() => Program.Call("ConvertService", "SaveRules",
            Newtonsoft.Json.Linq.JArray.Parse("[[{Id:'t22rule',ModelTypeId:790,Rule:{Id:'t22rule',Key:'t22rule',SourceFormId:'BOS_TestBill',TargetFormId:''}}],[],null]")));
        Assert.Equal("源单和目标单都不能为空。", refused.InnerException.Message);
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_META_CONVERTRULE WHERE FID = 't22rule'", 0));
    }

    [Fact]
    public void AnEmptyConversionFlowIsNotSaved()
    {
        var flow = new Kingdee.BOS.Core.Metadata.ConvertElement.ConvertMetaData { Id = "T22_Flow", ModelTypeId = 700, Flow = new Kingdee.BOS.Core.Metadata.ConvertElement.ConvertFlowElement() };
        var refused = Record.Exception(() => new MetaDataService().Save(ctx, flow));
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_META_OBJECTTYPE WHERE FID = 'T22_Flow'", 0));
        Assert.Contains("单据转换流程是空的", refused.Message);
    }
}

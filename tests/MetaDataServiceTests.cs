using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ElementMetadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Mobile.Metadata.ControlElement;
using Kingdee.BOS.Mobile.Metadata.EnitiyElement;
using Newtonsoft.Json.Linq;
using Xunit;

// Form metadata as the metadata service loads and saves it (T_META_OBJECTTYPE, the domain model), and the host passing forms and documents.
public class MetaDataServiceTests
{
    private readonly Context ctx = Program.Start();

    public MetaDataServiceTests()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(MetaDataServiceTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")));
    }

    [Fact]
    public void AShippedFormLoadsWithItsEntitiesAndFieldsAndAnUnknownIdIsRefused()
    {
        var meta = (FormMetadata)Program.Call("IMetaDataService", "Load", new JArray("BOS_FormBusinessServiceType", true));
        Assert.Equal("BOS_FormBusinessServiceType", meta.Id);
        Assert.Equal(200, meta.ModelTypeId);
        Assert.Equal("T_MDL_FORMBUSINESSTYPE", meta.BusinessInfo.GetEntity(0).TableName);
        Assert.Equal("PushClassName", meta.BusinessInfo.GetField("FPushClassName").PropertyName);

        var unknown = Assert.Throws<TargetInvocationException>(() => Program.Call("IMetaDataService", "Load", new JArray("NO_SUCH_FORM", true)));
        Assert.Equal("标识为“NO_SUCH_FORM”的业务对象不存在，或者被删除。", unknown.InnerException.Message);
    }

    [Fact]
    public void ASavedChangeIsWhatTheNextLoadReads()
    {
        var service = new MetaDataService();
        var meta = (FormMetadata)service.Load(ctx, "BOS_TestBill", false);
        meta.BusinessInfo.GetField("FNote").Name[2052] = "摘要";
        meta.Name[2052] = "改名单据";
        service.Save(ctx, meta);

        // A design-time load reads the stored rows, not the process's cache.
        var again = (FormMetadata)service.Load(ctx, "BOS_TestBill", false);
        Assert.Equal("摘要", again.BusinessInfo.GetField("FNote").Name[2052]);
        Assert.Equal("改名单据", (string)DBUtils.ExecuteScalar<string>(ctx, "SELECT FNAME FROM T_META_OBJECTTYPE_L WHERE FID = 'BOS_TestBill' AND FLOCALEID = 2052", null));
        Assert.Equal(2, again.BusinessInfo.Entrys.Count);
        Assert.Equal("FEntity", again.BusinessInfo.GetField("FQty").EntityKey);
        // The subsystem the stored form carries stays the form's own.
        Assert.Equal("BOS", DBUtils.ExecuteScalar<string>(ctx, "SELECT FSUBSYSID FROM T_META_OBJECTTYPE WHERE FID = 'BOS_TestBill'", null));
    }

    [Fact]
    public void DomainModelsAndValidationKindsComeFromTheirTables()
    {
        var model = (DomainModel)Program.Call("IMetaDataService", "GetDomainModel", new JArray(400));
        Assert.Equal("基础资料", model.Name[2052]);
        Assert.Contains(model.ElementTypes, t => t.Id == 34 && t.ElementClass.StartsWith("Kingdee.BOS.Core.Metadata.EntityElement.HeadEntity"));

        var kinds = (System.Collections.Generic.List<FormValidationType>)Program.Call("IMetaDataService", "GetFormValidationTypes", new JArray());
        Assert.Contains(kinds, k => k.Id == 2 && k.Description[2052] == "文本须符合格式" + Environment.NewLine + "格式为正则表达式");
    }

    [Fact]
    public void ValidatingDocumentsOfAFormNamedByIdRunsTheOperationsRules()
    {
        var result = (IOperationResult)Program.Call("OperationService", "Validate",
            JArray.Parse("['BOS_TestBill',[{'FBillNo':'A','FEntity':[{'FMaterialName':'M1','FQty':1}]},{'FBillNo':'B','FEntity':[{'FQty':2}]}],'Save',0,null]"));
        Assert.False(result.IsSuccess);
        Assert.Equal(1, result.ValidationErrors.Single().DataEntityIndex);
        Assert.Contains("物料名称", result.ValidationErrors.Single().Message);
    }

    [Fact]
    public void SavingBillsStopsAtTheLicenceCheck()
    {
        var refused = Assert.ThrowsAny<Exception>(() => Program.Call("SaveService", "Save",
            JArray.Parse("['BOS_TestBill',[{'FBillNo':'A','FEntity':[{'FMaterialName':'M1','FQty':1}]}],null,'']")));
        Assert.Contains("licence", (refused.InnerException ?? refused).Message);
    }

    [Fact]
    public void ANewFormFromTheBillTemplateSavesLoadsAndDeletes()
    {
        foreach (string table in new[] { "T_META_OBJECTTYPE", "T_META_OBJECTTYPE_L", "T_META_OBJECTTYPE_E", "T_META_OBJECTTYPENAMEEX" })
        {
            DBUtils.Execute(ctx, "DELETE FROM " + table + " WHERE FID = 'BOS_TmplBill'");
        }
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPENAMEEX_L WHERE FENTRYID = 'BOS_TmplBill'");
        var service = new MetaDataService();
        var meta = service.CreateFormTemplate(ctx, 100);
        meta.Id = "BOS_TmplBill";
        meta.BusinessInfo.GetForm().Id = "BOS_TmplBill";
        meta.ModelTypeId = 100;
        meta.Name[2052] = "模板单据";
        meta.BusinessInfo.Add(new TextField { Id = "FText", Key = "FText", ElementType = 1, EntityKey = "FBillHead", FieldName = "FTEXT" });
        service.Save(ctx, meta);
        // The head table is created with its field's column beside its key.
        Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM information_schema.columns WHERE table_name = lower(@t) AND column_name = 'ftext'", 0,
            new SqlParam("@t", KDDbType.String, meta.BusinessInfo.GetEntity(0).TableName)));

        var loaded = (FormMetadata)service.Load(ctx, "BOS_TmplBill", false);
        Assert.Equal(meta.BusinessInfo.GetEntity(0).TableName, loaded.BusinessInfo.GetEntity(0).TableName);
        var duplicate = service.CreateFormTemplate(ctx, 100);
        duplicate.Id = "BOS_TmplBill";
        duplicate.ModelTypeId = 100;
        var again = Assert.Throws<KDException>(() => service.Save(ctx, duplicate));
        Assert.Equal("唯一标识为 BOS_TmplBill 的对象已经存在。", again.Message);

        service.Delete(ctx, "BOS_TmplBill", null);
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_META_OBJECTTYPE WHERE FID = 'BOS_TmplBill'", 0));
    }

    [Fact]
    public void AMobileBillsProxyEntryAndFieldsReadTheirSourceBillsEntryAndFields()
    {
        const string xml = "<FormMetadata><Id>T22_Mob</Id><ModelTypeId>1400</ModelTypeId><BusinessInfo><Elements><MobileBillForm><Id>T22_Mob</Id><Key>T22_Mob</Key><BillFormId>BOS_TestBill</BillFormId></MobileBillForm>"
            + "<HeadEntity><Id>FBillHead</Id><Key>FBillHead</Key></HeadEntity><MobileProxyEntryEntity><Id>FMobEntry</Id><Key>FMobEntry</Key><SourceEntityKey>FEntity</SourceEntityKey></MobileProxyEntryEntity>"
            + "<MobileProxyField><Id>FMobQty</Id><Key>FMobQty</Key><EntityKey>FMobEntry</EntityKey><ControlFieldKey>FQty</ControlFieldKey></MobileProxyField>"
            + "<MobileProxyField><Id>FMobSeq</Id><Key>FMobSeq</Key><EntityKey>FMobEntry</EntityKey><ControlFieldKey>FSeq</ControlFieldKey></MobileProxyField></Elements></BusinessInfo>"
            + "<LayoutInfos><LayoutInfo><Id>_Default</Id><Key>_Default</Key><Appearances><MobileProxyEntryEntityAppearance><Id>FMobEntry</Id><Key>FMobEntry</Key></MobileProxyEntryEntityAppearance>"
            + "<MobileProxyFieldAppearance><Id>FMobQty</Id><Key>FMobQty</Key><EntityKey>FMobEntry</EntityKey></MobileProxyFieldAppearance>"
            + "<MobileProxyFieldAppearance><Id>FMobSeq</Id><Key>FMobSeq</Key><EntityKey>FMobEntry</EntityKey></MobileProxyFieldAppearance></Appearances></LayoutInfo></LayoutInfos></FormMetadata>";
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T22_Mob'; INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('T22_Mob', 1400, 'BOS', '1', '1', 0, @x)",
            new SqlParam("@x", KDDbType.String, xml));
        var layout = ((FormMetadata)Program.Call("IMetaDataService", "Load", new JArray("T22_Mob", false))).GetLayoutInfo();

        var entry = (MobileProxyEntryEntityAppearance)layout.GetAppearance("FMobEntry");
        Assert.Equal("T_TEST_BILLENTRY", entry.Entity.SourceEntryEntity.TableName);
        Assert.Equal("FQTY", ((MobileProxyFieldAppearance)layout.GetAppearance("FMobQty")).Field.SourceField.FieldName);
        // The entry's sequence, which the bill has no field for, gets a virtual integer field.
        Assert.IsType<IntegerField>(((MobileProxyFieldAppearance)layout.GetAppearance("FMobSeq")).Field.SourceField);
    }

    [Fact]
    public void AnEnumerationGoesToTheRecycleBinAndComesBack()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_FORMENUMHIS WHERE FID = 'tenum9'; DELETE FROM T_META_FORMENUMHIS_L WHERE FID = 'tenum9'; DELETE FROM T_META_FORMENUMITEMHIS WHERE FID = 'tenum9';"
            + " DELETE FROM T_META_FORMENUMITEMHIS_L WHERE FENUMID = 'tenum9a'; DELETE FROM T_META_FORMENUM WHERE FID = 'tenum9'; DELETE FROM T_META_FORMENUM_L WHERE FID = 'tenum9';"
            + " DELETE FROM T_META_FORMENUMITEM WHERE FID = 'tenum9'; DELETE FROM T_META_FORMENUMITEM_L WHERE FENUMID = 'tenum9a';"
            + " INSERT INTO T_META_FORMENUM (FID, FCATEGORY, FISSYSPRESET) VALUES ('tenum9', 1, '1'); INSERT INTO T_META_FORMENUM_L (FPKID, FID, FLOCALEID, FNAME) VALUES ('tenum9l', 'tenum9', 2052, '颜色');"
            + " INSERT INTO T_META_FORMENUMITEM (FENUMID, FID, FVALUE, FSEQ) VALUES ('tenum9a', 'tenum9', 'R', 1); INSERT INTO T_META_FORMENUMITEM_L (FPKID, FENUMID, FLOCALEID, FCAPTION) VALUES ('tenum9al', 'tenum9a', 2052, '红')");
        Assert.True((bool)Program.Call("IMetaDataService", "IsPresetEnumType", new JArray("tenum9")));
        Assert.False((bool)Program.Call("IMetaDataService", "IsPresetEnumType", new JArray("no-such-enum")));

        Assert.True((bool)Program.Call("IMetaDataService", "AddEnumObjectToRecycle", new JArray("tenum9")));
        var recycled = (System.Collections.Generic.List<EnumObjectHIS>)Program.Call("IMetaDataService", "GetRecycleEnumObjectList", new JArray());
        Assert.Equal("颜色", recycled.Single(e => e.Id == "tenum9").Name[2052]);
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_META_FORMENUMITEM WHERE FID = 'tenum9'", 0));

        Assert.True((bool)Program.Call("IMetaDataService", "RecoverEnumObject", new JArray("tenum9")));
        var live = (System.Collections.Generic.List<Kingdee.BOS.Orm.DataEntity.DynamicObject>)Program.Call("IMetaDataService", "GetEnumObjectList", new JArray());
        Assert.Contains(live, e => (string)e["Id"] == "tenum9");
        Assert.Equal("红", DBUtils.ExecuteScalar<string>(ctx, "SELECT FCAPTION FROM T_META_FORMENUMITEM_L WHERE FENUMID = 'tenum9a'", null));
    }

    [Fact]
    public void TheConsoleListsItsSubFunctionsAndMenusAndHidesAFormsMenus()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_CONSOLESUBFUNC WHERE FSUBFUNCID = 'tsub9'; DELETE FROM T_META_CONSOLESUBFUNC_L WHERE FSUBFUNCID = 'tsub9';"
            + " DELETE FROM T_META_CONSOLEDETAIL WHERE FDETAILFUNCID = 'tdet9'; DELETE FROM T_META_CONSOLEDETAIL_L WHERE FDETAILFUNCID = 'tdet9';"
            + " INSERT INTO T_META_CONSOLESUBFUNC (FSUBFUNCID, FSUBSYSTEMID, FNUMBER, FSEQ) VALUES ('tsub9', 'BOS', 'S9', 9);"
            + " INSERT INTO T_META_CONSOLESUBFUNC_L (FPKID, FSUBFUNCID, FLOCALEID, FNAME) VALUES ('tsub9l', 'tsub9', 2052, '测试子功能');"
            + " INSERT INTO T_META_CONSOLEDETAIL (FDETAILFUNCID, FSUBFUNCID, FNUMBER, FOBJECTID, FSEQ) VALUES ('tdet9', 'tsub9', 'D9', 'BOS_TestBill', 1);"
            + " INSERT INTO T_META_CONSOLEDETAIL_L (FPKID, FDETAILFUNCID, FLOCALEID, FNAME) VALUES ('tdet9l', 'tdet9', 2052, '测试菜单')");
        var subs = (System.Collections.IEnumerable)Program.Call("IMetaDataService", "GetSubFuncList", new JArray());
        Assert.Contains(subs.Cast<dynamic>(), s => s.SubFuncID == "tsub9" && s.Name[2052] == "测试子功能");
        var menus = ((System.Collections.IEnumerable)Program.Call("IMetaDataService", "GetConsoleDetailFunc", new JArray("tsub9"))).Cast<dynamic>().ToList();
        Assert.Equal("BOS_TestBill", (string)menus.Single().ObjectTypeId);

        Assert.True((bool)Program.Call("IMetaDataService", "SetPublishedDetailFuncVisible", new JArray("BOS_TestBill", 0)));
        Assert.Equal("0", DBUtils.ExecuteScalar<string>(ctx, "SELECT FVISIBLE FROM T_META_CONSOLEDETAIL WHERE FDETAILFUNCID = 'tdet9'", null));
    }

    [Fact]
    public void FormsUsingAnEnumGetANewVersionAndAnExtensionItsRoot()
    {
        const string xml = "<FormMetadata><BusinessInfo><Elements><ComboField><Id>F1</Id><EnumType>t16e</EnumType></ComboField></Elements></BusinessInfo></FormMetadata>";
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID IN ('T16_BILL', 'T16_EXT', 'T16_ROOT');"
            + " INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FMAINVERSION, FDEVTYPE, FINHERITPATH, FKERNELXML) VALUES"
            + " ('T16_BILL', 100, '1', 0, NULL, '" + xml + "'), ('T16_EXT', 100, '1', 2, 'T16_ROOT,T16_MID', '" + xml + "'), ('T16_ROOT', 100, '1', 0, NULL, '<FormMetadata/>')");
        Program.Call("IMetaDataService", "UpdateMetaCacheByEnumTypeId", new JArray("t16e"));
        Assert.Equal(2L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_META_OBJECTTYPE WHERE FID IN ('T16_BILL', 'T16_ROOT') AND FMAINVERSION <> '1'", 0L));
        Assert.Equal("1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FMAINVERSION FROM T_META_OBJECTTYPE WHERE FID = 'T16_EXT'", null));
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID IN ('T16_BILL', 'T16_EXT', 'T16_ROOT')");
    }
}

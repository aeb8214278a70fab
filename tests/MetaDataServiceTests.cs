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
        service.Save(ctx, meta);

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
}

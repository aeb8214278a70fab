using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// IMetaDataService's edit checks, version stamps, catalogue, preset data and conversion look-ups, as the host calls them.
public class MetaDataCatalogTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AFormNotCheckedOutCanBeEdited()
    {
        Assert.True((bool)Program.Call("IMetaDataService", "CanEdit", new JArray("SEC_User", null)));
    }

    [Fact]
    public void AVersionStampForTheManagementSiteIsDroppedWhenItIsUnreachable()
    {
        Assert.Null(Record.Exception(() => Program.Call("IMetaDataService", "UpdateFormTypeVersion", new JArray("SEC_User", 400, "v-t85"))));
        Assert.Equal("", (string)Program.Call("IMetaDataService", "GetFormTypeVersionFromMCAppCache", new JArray("area", "SEC_User", 400)));
    }

    [Fact]
    public void TheCatalogueListsObjectTypesBySubsystemAndModelType()
    {
        var rows = (DynamicObject[])Program.Call("IMetaDataService", "GetObjectTypes", new JArray(new JArray("BOS"), new JArray(400), false));
        Assert.Contains(rows, r => (string)r["Id"] == "SEC_User");
        Assert.DoesNotContain(rows, r => (string)r["Id"] == "BOS_ObjectType");
        Assert.Empty((DynamicObject[])Program.Call("IMetaDataService", "GetObjectTypes", new JArray(new JArray(), new JArray(), false)));
        Assert.True((bool)Program.Call("IMetaDataService", "IsExistMetaObjectType", new JArray("SEC_User")));
    }

    [Fact]
    public void ASearchTextFindsObjectTypesByTheirNameInTheUsersLanguage()
    {
        // "用户" is in the user form's name (its language table's row for the context's locale), not in its id.
        var rows = (DynamicObject[])Program.Call("IMetaDataService", "QueryObjectType", new JArray("用户"));
        Assert.Contains(rows, r => (string)r["Id"] == "SEC_User");
        Assert.DoesNotContain(rows, r => (string)r["Id"] == "BOS_ObjectType");
    }

    [Fact]
    public void ABaseDataFormsMetadataWouldPresetItsLookUpAndPermissionObjects()
    {
        var changes = (Dictionary<string, IEnumerable<IPreInsertData>>)Program.Call("IMetaDataService", "CheckMetaDataChanges", new JArray("BD_Department"));
        Assert.Single(changes["LookUpObjectPIDService"]);
        Assert.Null(changes["BillCodeRulePIDService"]);
    }

    [Fact]
    public void TheConversionRulesBetweenTwoBillsAreFound()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(MetaDataCatalogTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")));
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestPush.sql")));
        var rules = (List<ConvertRuleElement>)Program.Call("IMetaDataService", "GetConvertRules", new JArray("BOS_TestBill", "BOS_TestTgtBill"));
        Assert.NotEmpty(rules);
        Assert.All(rules, r => Assert.Equal("BOS_TestTgtBill", r.TargetFormId));
        Assert.Empty((List<ConvertRuleElement>)Program.Call("IMetaDataService", "GetConvertRules", new JArray("BOS_TestTgtBill", "BOS_TestBill")));
    }
}

using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.MetadataProvider;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata;
using Newtonsoft.Json.Linq;
using Xunit;

// Forms of dynamic metadata providers (`formId@provider`) through the metadata service; this installation's settings register none,
// an application registers its own.
public class MetadataProviderTests
{
    private readonly Context ctx = Program.Start();

    // An application's provider: the base form's copy, named after its own id.
    public class NamedProvider : AbstractMetadataProvider
    {
        public override FormMetadata DynaAssemblyFormMeta(Context ctx, DomainAsm da, string sourceId)
        {
            da.Fm.Name = new LocaleValue(sourceId, 2052);
            return da.Fm;
        }
    }

    [Fact]
    public void AFormOfAProviderIsTheBaseFormsCopyUnderItsIdOnceTheProviderIsRegistered()
    {
        var refused = Assert.Throws<TargetInvocationException>(() => Program.Call("IMetaDataService", "Load", new JArray("BOS_TestBill@t22", true)));
        Assert.Equal("元数据提供者没有对应注册信息！", refused.InnerException.Message);

        string dir = System.IO.Path.GetDirectoryName(new System.Uri(typeof(MetadataProviderTests).Assembly.CodeBase).LocalPath);
        Kingdee.BOS.App.Data.DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestBill.sql")));
        MetadataProviderFactory.Instance.AddOrUpdateProvider("t22", typeof(NamedProvider).FullName + "," + typeof(NamedProvider).Assembly.GetName().Name);
        var form = (FormMetadata)Program.Call("IMetaDataService", "Load", new JArray("BOS_TestBill@t22", true));
        Assert.Equal(new[] { "BOS_TestBill@t22", "BOS_TestBill@t22", "BOS_TestBill", "BOS_TestBill@t22" },
            new[] { form.Id, form.BusinessInfo.GetForm().Id, form.BaseObjectId, form.Name[2052] });
        Assert.Equal(Enu_DevType.DynCs, form.DevType);
        Assert.NotNull(form.BusinessInfo.GetField("FBillNo"));
        Assert.Equal("BOS_TestBill", ((FormMetadata)Program.Call("IMetaDataService", "Load", new JArray("BOS_TestBill", true))).BusinessInfo.GetForm().Id);
        Assert.Equal("BOS_TestBill", Program.Call("IMetaDataService", "GetFilterSchemaObjectTypeId", new JArray("BOS_TestBill@t22")));
        Assert.Equal("BOS_TestBill", Program.Call("IMetaDataService", "GetLogObjectTypeId", new JArray("BOS_TestBill@t22")));
    }
}

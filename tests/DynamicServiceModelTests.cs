using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.DynamiceService;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.DynamicService;
using Newtonsoft.Json.Linq;
using Xunit;

// IDynamiceServiceModelManager: form-operation service models stored as XML, as the host calls it.
public class DynamicServiceModelTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AModelIsStoredAndReadBackByFormAndAnOperationTakesOneServiceOnly()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_DYNAMICSERVICEMODEL WHERE FFORMID = 'F96601'");
        Program.Call("IDynamiceServiceModelManager", "New", new JArray(JObject.FromObject(new { ServiceId = "sv96601", FormId = "F96601", OperationId = "Audit", Status = true })));
        var models = ((IEnumerable<FormServiceModel>)Program.Call("IDynamiceServiceModelManager", "GetByFormId", new JArray("F96601"))).ToList();
        Assert.Equal("sv96601", models.Single().ServiceId);
        Assert.True(models.Single().Status);
        var manager = new DynamicServiceManager();
        Assert.Throws<KDBusinessException>(() => manager.New(ctx, new FormServiceModel { ServiceId = "sv96602", FormId = "F96601", OperationId = "Audit" }));
        manager.New(ctx, new FormServiceModel { ServiceId = "sv96602", FormId = "F96601", OperationId = "Save" });
        Assert.Equal(2, manager.GetByFormId(ctx, "F96601").Count());
    }
}

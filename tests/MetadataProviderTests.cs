using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// Forms of dynamic metadata providers (`formId@provider`) through the metadata service; this installation's settings register none.
public class MetadataProviderTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AFormOfAProviderThatIsNotRegisteredIsRefused()
    {
        var refused = Assert.Throws<TargetInvocationException>(() => Program.Call("IMetaDataService", "Load", new JArray("BOS_TestBill@t22", true)));
        Assert.Equal("元数据提供者没有对应注册信息！", refused.InnerException.Message);
    }
}

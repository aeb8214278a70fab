using System.Collections.Generic;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// ISMSService sending: the SMS gateway is unreachable here.
public class SMSTests
{
    private readonly Context ctx = Program.Start();

    private static DynamicObject Config(bool started)
    {
        var type = new DynamicObjectType("BOS_SMSInterfaceConfig");
        foreach (string name in new[] { "URL", "UserName", "Password", "FVendorGroup" })
        {
            type.RegisterSimpleProperty(name, typeof(string));
        }
        type.RegisterSimpleProperty("HasStarted", typeof(bool));
        var config = new DynamicObject(type);
        config["URL"] = "127.0.0.1:9";
        config["UserName"] = "user";
        config["Password"] = "pwd";
        config["HasStarted"] = started;
        return config;
    }

    [Fact]
    public void SendingThroughAnUnreachableGatewayFails()
    {
        Assert.False(new SMSService().SendSMS(ctx, Config(true), new List<string> { "13800000000" }, "hello"));
    }

    [Fact]
    public void NoReceiverSendsNothingAndAStoppedConfigRefuses()
    {
        Assert.False(new SMSService().SendSMS(ctx, null, new List<string>(), "hello"));
        var e = Assert.Throws<KDBusinessException>(() => new SMSService().SendSMS(ctx, Config(false), new List<string> { "13800000000" }, "hello"));
        Assert.Equal("短信配置未启用", e.Message);
    }

    [Fact]
    public void HostSendWithoutAConfigurationIsRefused()
    {
        var e = Assert.Throws<TargetInvocationException>(() => Program.Call("ISMSService", "SendSMS", new JArray(new JArray("13800000000"), "hello")));
        Assert.Equal("短信配置未启用", e.InnerException.Message);
    }
}

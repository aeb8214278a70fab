using System.Collections.Generic;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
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

    [Fact]
    public void AStoredStartedConfigurationIsReadAndSendsToItsGatewayWhichIsUnreachable()
    {
        var cache = Kingdee.BOS.Cache.KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey());
        try
        {
            DBUtils.Execute(ctx, "INSERT INTO T_BAS_SYSPARAMETER (FID, FPARAMETEROBJID, FPARAMETERS) VALUES ('sms60', 'BOS_SMSInterfaceConfig', '<BOS_SMSInterfaceConfig>"
                + "<URL>127.0.0.1:9</URL><UserName>u</UserName><Password>p</Password><FVendorGroup>1</FVendorGroup><HasStarted>true</HasStarted></BOS_SMSInterfaceConfig>')");
            cache.ClearRegion();
            Assert.True((bool)Program.Call("ISMSService", "IsStartSms", new JArray()));
            Assert.False((bool)Program.Call("ISMSService", "SendSMS", new JArray(new JArray("13800000000"), "hello")));
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'BOS_SMSInterfaceConfig'");
            cache.ClearRegion();
        }
    }

    [Fact]
    public void UsageAndTheAllowancePullStopAtTheUnreachableManagementCentreAndLeaveTheStoredAllowance()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_INTERPOSEMESINFO WHERE FID = 97301; INSERT INTO T_BAS_INTERPOSEMESINFO (FID, FINITVALUE, FTENANTID) VALUES (97301, 'v', '')");
        var refused = Assert.Throws<TargetInvocationException>(() => Program.Call("ISMSService", "GetSMSCount", new JArray()));
        Assert.IsType<System.Net.WebException>(refused.InnerException);
        Program.Call("SmsPullMCSmsInfo", "Execute", new JArray("http://127.0.0.1:9/k3cloud/"));
        Assert.Equal("v", DBUtils.ExecuteScalar<string>(ctx, "SELECT FINITVALUE FROM T_BAS_INTERPOSEMESINFO WHERE FID = 97301", ""));
    }

    [Fact]
    public void ReceiversGetThePhonesOfTheirActiveUsers()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID IN (8261, 8262);"
            + " INSERT INTO T_SEC_USER (FUSERID, FNAME, FPHONE, FFORBIDSTATUS, FUSERTYPE) VALUES (8261, 's1', '13900008261', 'A', '1'), (8262, 's2', '13900008262', 'B', '1')");
        var receivers = (List<Kingdee.BOS.Msg.PhoneInfo>)Program.Call("ISMSService", "GetUserMemberReceiverCollection",
            JArray.Parse("[[{\"ReceiverUser\":8261},{\"ReceiverUser\":8262}]]"));
        Assert.Equal("13900008261", Assert.Single(receivers).Phone);
    }

    [Fact]
    public void CloudSignaturesAndTheKingdeeGatewayNeedTheUnreachableManagementCentre()
    {
        var refused = Assert.Throws<TargetInvocationException>(() => Program.Call("ISMSService", "GetSMSSignatureList", JArray.Parse("[{}]")));
        Assert.IsType<System.Net.WebException>(refused.InnerException);
        refused = Assert.Throws<TargetInvocationException>(() => Program.Call("ISMSService", "CheckKingdeeSMSServer", new JArray()));
        Assert.IsType<System.Net.WebException>(refused.InnerException);
        var check = (Kingdee.BOS.BusinessEntity.SMSConfig.SMSCheckResultInfo)Program.Call("SMSService", "CheckSMSServer", new JArray("127.0.0.1:9", "u", "p"));
        Assert.Equal(0, check.SendResultId);
    }
}

using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// The chat platform's cloud-facing jobs as the host resolves and calls them,
// with no team configured: each ends at its outside host's unreachable answer, the licence's refusal or its own check.
public class YunZhiJiaTests
{
    private readonly Context ctx = Program.Start();

    private static JObject Call(string service, string method, string args)
    {
        return JObject.FromObject(Program.Call(service, method, JArray.Parse(args)));
    }

    [Theory]
    [InlineData("IYunZhiJiaService", "Authentication", "['u','p']", "Message", "mobile chat platform unreachable")]
    [InlineData("IYunZhiJiaService", "GetAuthCode", "['u','p','']", "Message", "mobile chat platform unreachable")]
    [InlineData("IYunZhiJiaService", "GetSSOToken", "[]", "error", "mobile chat platform unreachable")]
    [InlineData("IYunZhiJiaService", "GetToken", "[{AppId:'a1',AppSecret:'s1',AuthCode:'c1'}]", "error", "mobile report service unreachable")]
    [InlineData("IYunZhiJiaAccessService", "GetAdminCompany", "['u','p']", "error", "mobile chat platform unreachable")]
    [InlineData("ICloudPlatServcie", "SendTips", "[{}]", "Message", "mobile chat platform unreachable")]
    [InlineData("ICloudPlatServcie", "UpdateHelpAssistInfo", "[{Prod_inst_code:'p1',VersionId:'8.0'}]", "message", "获取产品帮助助手数据失败:")]
    [InlineData("IThirdPartySystemService", "GetThirdUserInfo", "[{}]", "message", "third-party platform unreachable")]
    public void CloudCallsAnswerThatTheirHostIsUnreachable(string service, string method, string args, string key, string message)
    {
        var result = Call(service, method, args);
        Assert.StartsWith(message, (string)result[key]);
        Assert.False((bool)(result["Successful"] ?? result["success"]));
    }

    [Theory]
    [InlineData("IYunZhiJiaService", "Initialize", "[]", "Message", "没有找到许可文件")]
    [InlineData("IYunZhiJiaService", "UpdateYunZhiJiaUserMap", "[]", "Message", "云之家是手工配置的")]
    [InlineData("IYunZhiJiaService", "UpdateYunZhiJiaUserMap", "[[{UserId:1,Phone:'13800000000'}]]", "Message", "Cannot Get The YunZhiJiaConfig")]
    [InlineData("IYunZhiJiaService", "GetLightAppLicInfo", "[['10681'],'','']", "message", "无法获取云之家配置")]
    [InlineData("IYunZhiJiaAccessService", "GetPerson", "[[1,2]]", "Message", "没有配置云之家团队")]
    [InlineData("IYunZhiJiaAccessService", "GetNewkey", "[['a','b']]", "description", "无法获取到产品序列号")]
    [InlineData("IYunZhiJiaAccessService", "GetGroupAccessToken", "[0]", "error", "无法获取到通讯录只读密钥信息")]
    [InlineData("IYunZhiJiaAccessService", "GetAccessToken", "['31999',0]", "error", "appId:31999 not exist")]
    [InlineData("IYZJUnifiedProcessService", "CheckPurchase", "[{AppId:'10681'}]", "Error", "acctoken is empty")]
    [InlineData("IYZJUnifiedProcessService", "DelTodoMsg", "[{AppId:'10681'}]", "Error", "acctoken is empty")]
    [InlineData("IIMSdkInfoService", "GetIMSdkTicket", "['pv','flag','biz',1700000000]", "error", "无法查找到云之家团队id信息")]
    public void WithoutATeamOrLicenceTheCallsRefuseBeforeTheCloud(string service, string method, string args, string key, string message)
    {
        Assert.Contains(message, (string)Call(service, method, args)[key]);
    }

    [Fact]
    public void ConfigToTheMobileCloudAndTheMobileDataCentreFailAsUnreachable()
    {
        Assert.False((bool)Call("IYunZhiJiaService", "SaveConfigToLightMC", "[{}]")["success"]);
        var e = Assert.Throws<TargetInvocationException>(() => Program.Call("IYunZhiJiaService", "SetMobileDataCenter", new JArray(ctx.DBId, "t1")));
        Assert.IsType<System.Net.WebException>(e.InnerException);
    }

    [Fact]
    public void ASecretStaysAsGivenWhenThePlatformsKeySchemeRefuses()
    {
        Assert.Equal("secret", Program.Call("IYunZhiJiaAccessService", "EncryptPWD", new JArray("secret", ctx.DBId)));
    }

    [Fact]
    public void TheHelpSyncStoresNothingWhenTheCloudIsUnreachable()
    {
        long before = DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_BAS_HELPASSISTANTINFO", 0);
        Program.Call("HelpAssistantScheduleService", "Run", JArray.Parse("[{Id:'s51'}]"));
        Assert.Equal(before, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_BAS_HELPASSISTANTINFO", 0));
    }

    [Fact]
    public void AMessageLinkIsRebuiltOnTheDefaultPortalWhenTheMobileCloudIsUnreachable()
    {
        string url = (string)Program.Call("RebuildUrlHelper", "RebuildUrl", new JArray("https://cloud.example", "10681", "http://erp/k3cloud/mobile/a.html?x=1", false));
        Assert.StartsWith("https://portal.example/mobile/index.html?originalurl=aHR0cDovL2VycC9rM2Nsb3VkL21vYmlsZS9hLmh0bWw%2feD0x&", url);
        Assert.EndsWith("&appid=10681&push=1", url);
        Assert.Equal("", Program.Call("RebuildUrlHelper", "RebuildUrl", new JArray("https://cloud.example", "10681", "", false)));
    }
}

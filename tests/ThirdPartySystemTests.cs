using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// IThirdPartySystemService as the host resolves and calls it: signatures checked on T_SEC_SIMPLEPASSPORT, approval calls logged,
// third-party user mappings.
public class ThirdPartySystemTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void VerifySignatureRefusesUnknownAndForbiddenApplications()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_SIMPLEPASSPORT WHERE FAPPID IN ('t9_unknown', 't9_forbidden');"
            + " INSERT INTO T_SEC_SIMPLEPASSPORT (FAPPID, FFORBIDSTATUS, FVALIDITYTIME) VALUES ('t9_forbidden', 'B', 10)");
        var unknown = (ResultInfo)Program.Call("IThirdPartySystemService", "VerifySignature", new JArray(new JObject { ["AppId"] = "t9_unknown" }));
        Assert.False(unknown.Successful);
        Assert.Contains("未授权", unknown.Message);

        var forbidden = (ResultInfo)Program.Call("IThirdPartySystemService", "VerifySignature", new JArray(new JObject { ["AppId"] = "t9_forbidden" }));
        Assert.False(forbidden.Successful);
        Assert.Contains("已被禁用", forbidden.Message);
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_SIMPLEPASSPORT WHERE FAPPID = 't9_forbidden'");
    }

    [Fact]
    public void ApprovalCallIsLoggedWithItsOutcome()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_THIRDAPPROVELOG WHERE FMSGSOURCE = 't59'");
        var logged = (ResultInfo)Program.Call("IThirdPartySystemService", "WriteLog", new JArray(new JObject
        {
            ["ReceiveTime"] = "2026-12-13T10:00:00", ["SendTime"] = "2026-12-13T10:00:01", ["InterfaceType"] = 2, ["MsgSource"] = "t59", ["Issuccess"] = true
        }));
        Assert.True(logged.Successful);
        Assert.Equal("12", DBUtils.ExecuteScalar(ctx, "SELECT FISSUCCESS || FINTERFACETYPE FROM T_BAS_THIRDAPPROVELOG WHERE FMSGSOURCE = 't59'"));
    }

    [Fact]
    public void AUserIsMappedOnceAndFoundByTeamAndOpenId()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_THIRDUSERMAP WHERE FEID = 'e62' OR FUSERID = " + ctx.UserId
            + "; INSERT INTO T_SEC_USER (FUSERID) VALUES (" + ctx.UserId + ") ON CONFLICT DO NOTHING");
        var user = new JObject { ["eid"] = "e62", ["openId"] = "o62", ["userId"] = ctx.UserId, ["entryrole"] = "XT", ["userNameCn"] = "六二" };
        Assert.True(((ResultInfo)Program.Call("IThirdPartySystemService", "SaveThirdUserMap", new JArray(user))).Successful);
        var again = (ResultInfo)Program.Call("IThirdPartySystemService", "SaveThirdUserMap", new JArray(user));
        Assert.False(again.Successful);
        Assert.Contains("与第三方产品用户【六二】的映射关系", again.Message);

        var found = JToken.FromObject(Program.Call("IThirdPartySystemService", "GetThirdUserMapInfo", new JArray(new JObject { ["eid"] = "e62", ["openId"] = "o62", ["entryrole"] = "XT", ["userId"] = "1" })));
        Assert.Equal((int)ctx.UserId, (int)found["Result"][0]["userId"]);
        Assert.Equal("A", (string)found["Result"][0]["Status"]);
        var blank = JToken.FromObject(Program.Call("IThirdPartySystemService", "GetThirdUserMapInfo", new JArray(new JObject { ["eid"] = "", ["userId"] = "1" })));
        Assert.Equal("请传入正确的用户信息！", (string)blank["Message"]);
    }

    [Fact]
    public void ManagerUrlsFallBackToThePortalWhileTheMobileCloudIsUnreachable()
    {
        var urls = JToken.FromObject(Program.Call("IThirdPartySystemService", "GetManagerUrl", new JArray()));
        Assert.Equal("https://portal.example/", (string)urls["HostUrl"]);
        Assert.Equal("https://portal.example/mobile/webport.html", (string)urls["WebPortUrl"]);
    }
}

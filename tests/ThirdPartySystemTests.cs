using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// IThirdPartySystemService.VerifySignature as the host resolves and calls it, on T_SEC_SIMPLEPASSPORT.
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
}

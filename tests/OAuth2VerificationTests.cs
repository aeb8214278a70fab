using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IOAuth2VerificationService as the host resolves and calls it: token pairs stored, rotated once, read back.
public class OAuth2VerificationTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void APairIsRotatedOnceAndOnlyTheNewAccessTokenIsFound()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_LOGINOAUTHACCESSTOKEN WHERE FUSERID = 6501");
        Assert.Equal(1, Program.Call("IOAuth2VerificationService", "SaveOAuthInfo", new JArray(new JObject
        {
            ["userid"] = 6501, ["accesstoken"] = "at65", ["refreshtoken"] = "rt65", ["expiresdate"] = "2027-01-01T00:00:00"
        })));
        Assert.Equal(6501L, JToken.FromObject(Program.Call("IOAuth2VerificationService", "GetOAuthInfo", new JArray("at65")))["userid"].ToObject<long>());

        var rotated = JToken.FromObject(Program.Call("IOAuth2VerificationService", "RefreshAccessToken", new JArray("at65", "rt65")));
        Assert.NotEqual("at65", (string)rotated["accesstoken"]);
        Assert.Null(Program.Call("IOAuth2VerificationService", "RefreshAccessToken", new JArray("at65", "rt65")));
        Assert.Null((string)JToken.FromObject(Program.Call("IOAuth2VerificationService", "GetOAuthInfo", new JArray("at65")))["accesstoken"]);
        Assert.Equal(6501L, JToken.FromObject(Program.Call("IOAuth2VerificationService", "GetOAuthInfo", new JArray((string)rotated["accesstoken"])))["userid"].ToObject<long>());
    }
}

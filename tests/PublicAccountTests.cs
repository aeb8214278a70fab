using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IPublicAccountService: public-account keys and subscribers (accounts with no stored cipher text).
public class PublicAccountTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AccountKeyIsThePlainKeyWhileNoCipherIsStored()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_PUBLICACCOUNT WHERE FID IN (90231, 90232);"
            + " INSERT INTO T_BAS_PUBLICACCOUNT (FID, FACCOUNTID, FACCOUNTKEY, FACCOUNTKEYENCRP) VALUES (90231, 't2-acc', 'k-123', ' ')");
        Assert.Equal("k-123", Program.Call("IPublicAccountService", "GetAccountKeyByID", new JArray { "t2-acc" }));
        Assert.Equal("", Program.Call("IPublicAccountService", "GetAccountKeyByID", new JArray { "t2-none" }));
    }

    [Fact]
    public void SubscribersOfAnAccountAreListedAndAnAccountWithoutThemGivesNone()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_PUBLICACCOUNT WHERE FID IN (90233, 90234); DELETE FROM T_MOB_PUBSSB WHERE FID IN (90233, 90234);"
            + " INSERT INTO T_BAS_PUBLICACCOUNT (FID, FACCOUNTID, FACCOUNTKEY) VALUES (90233, 't2-sub', 'k'), (90234, 't2-nosub', 'k');"
            + " INSERT INTO T_MOB_PUBSSB (FID, FUSERID) VALUES (90233, 5), (90233, 6)");
        var users = (List<int>)Program.Call("IPublicAccountService", "GetPubFidByID", new JArray { "t2-sub" });
        users.Sort();
        Assert.Equal(new[] { 5, 6 }, users);
        Assert.Empty((List<int>)Program.Call("IPublicAccountService", "GetPubFidByID", new JArray { "t2-nosub" }));
    }

    [Fact]
    public void ClearingAccountKeysEmptiesKeyIdAndStatusOfEveryAccount()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_PUBLICACCOUNT WHERE FID IN (90235, 90236);"
            + " INSERT INTO T_BAS_PUBLICACCOUNT VALUES (90235, 't2-c1', 'k1', 'cipher', 1), (90236, 't2-c2', 'k2', ' ', 1)");
        Program.Call("IPublicAccountService", "UpdateAccountKey", new JArray());
        Assert.Equal(0L, DBUtils.ExecuteScalar<long>(ctx, "SELECT count(1) FROM T_BAS_PUBLICACCOUNT WHERE FACCOUNTKEY <> '' OR FACCOUNTID <> '' OR FSTATUS <> 0"));
        Assert.Equal(" ", DBUtils.ExecuteScalar<string>(ctx, "SELECT FACCOUNTKEYENCRP FROM T_BAS_PUBLICACCOUNT WHERE FID = 90235"));
    }

    [Fact]
    public void AnAccountLoadsByIdWithItsPlainKeyAndItsKeyIsNotEncryptedWithoutTheKeyScheme()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_PUBLICACCOUNT WHERE FID = 90235;"
            + " INSERT INTO T_BAS_PUBLICACCOUNT (FID, FACCOUNTID, FACCOUNTKEY, FACCOUNTKEYENCRP) VALUES (90235, 't2-byid', 'k-235', ' ')");
        var account = (Kingdee.BOS.Orm.DataEntity.DynamicObject)Program.Call("IPublicAccountService", "GetPublicAccountByID", new JArray(90235));
        Assert.Equal("k-235", account["AccountKey"]);
        Assert.Null(Program.Call("IPublicAccountService", "GetPublicAccountByID", new JArray(90239)));

        Assert.ThrowsAny<System.Exception>(() => Program.Call("IPublicAccountService", "EncryptAccountKey", new JArray()));
        Assert.Equal(" ", DBUtils.ExecuteScalar<string>(ctx, "SELECT FACCOUNTKEYENCRP FROM T_BAS_PUBLICACCOUNT WHERE FID = 90235", null));
    }
}

using Kingdee.BOS;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IPasswordPolicyService's lockout state on T_SEC_USER, as the host resolves and calls it.
public class PasswordPolicyTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void UnlockingAllUsersClearsTheirErrorCountsLocksAndUnlockTimes()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID IN (8601, 8602);"
            + " INSERT INTO T_SEC_USER (FUSERID, FNAME, FERRORCOUNT, FISLOCK, FUNLOCKTIME) VALUES (8601, 'p1', 5, '1', now()), (8602, 'p2', 2, '0', NULL)");
        Program.Call("IPasswordPolicyService", "UnlockAllUser", new JArray());
        Assert.Equal(0L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(1) FROM T_SEC_USER WHERE FUSERID IN (8601, 8602) AND (FERRORCOUNT <> 0 OR FISLOCK <> '0' OR FUNLOCKTIME IS NOT NULL)", -1L));
    }

    [Fact]
    public void OnlyTheAdministratorsPasswordIsHeldToLengthAndKindsOfCharacters()
    {
        ResultInfo Verify(long user, string password) => (ResultInfo)Program.Call("AdminPasswordPolicer", "VerifyPassword", new JArray(user, password));
        Assert.False(Verify(16394, "888888").Successful);
        Assert.False(Verify(16394, "Ab#1").Successful);
        Assert.Contains("数字", Verify(16394, "abcdefgh").Message);
        Assert.True(Verify(16394, "Abc#12345").Successful);
        Assert.True(Verify(97801, "888888").Successful);
        Assert.Equal("密码不能为：888888", ((ResultInfo)Program.Call("AdminPasswordPolicer", "ForceVerifyPassword", new JArray(16394, "888888"))).Message);
    }
}

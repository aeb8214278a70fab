using Kingdee.BOS;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Cache;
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

    [Fact]
    public void ThePolicyNeedsTheLengthAndCharacterKindsItNamesAndDescribesThem()
    {
        IKCacheManager cache = KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey());
        cache.ClearRegion();
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'SEC_PasswordPolicy';"
            + " INSERT INTO T_BAS_SYSPARAMETER (FPARAMETEROBJID, FORGID, FACCTBOOKID, FACCTPOLICYID, FPARAMETERS) VALUES ('SEC_PasswordPolicy', 0, 0, 0,"
            + " '<SEC_PasswordPolicy><MinLength>6</MinLength><CharTypes>1,2</CharTypes></SEC_PasswordPolicy>')");
        try
        {
            Assert.True((bool)Program.Call("IPasswordPolicyService", "CheckPassword", new JArray("Abc123")));
            Assert.Equal("新密码不符合密码规则，请重新输入！", Assert.ThrowsAny<System.Exception>(() => Program.Call("IPasswordPolicyService", "CheckPassword", new JArray("abcdefgh"))).InnerException.Message);
            Assert.ThrowsAny<System.Exception>(() => Program.Call("IPasswordPolicyService", "CheckPassword", new JArray("1a")));
            Assert.Equal("请输入6-20位含数字、字母的密码", (string)Program.Call("IPasswordPolicyService", "GetPolicyLabel", new JArray()));
        }
        finally
        {
            DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'SEC_PasswordPolicy'");
            cache.ClearRegion();
        }
    }

    [Fact]
    public void TheRightPasswordLogsInUnderAStoredPolicyOnlyWithinTheTimeRuleOfTheUsersOrganisation()
    {
        IKCacheManager cache = KCacheManagerFactory.Instance.GetCacheManager("Para_Cache_SystemParameterRegion", ctx.GetDBCacheKey());
        cache.ClearRegion();
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID = 8651; DELETE FROM T_SEC_TIMELIMITRULEAPPLY WHERE FUSERID = 8651; INSERT INTO T_SEC_USER (FUSERID, FNAME) VALUES (8651, 'p51');"
            + " DELETE FROM T_SEC_USERORG WHERE FUSERID = 8651; INSERT INTO T_SEC_USERORG (FENTITYID, FUSERID, FORGID) VALUES (86511, 8651, 8651);"
            + " DELETE FROM T_SEC_TIMELIMITRULE WHERE FRULEID = 8651; INSERT INTO T_SEC_TIMELIMITRULE (FRULEID, FORGID, FLIMITTYPE, FSTARTTIME, FENDTIME) VALUES (8651, 8651, 1, now() - interval '3 day', now() - interval '2 day');"
            + " DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'SEC_PasswordPolicy'; INSERT INTO T_BAS_SYSPARAMETER (FPARAMETEROBJID, FORGID, FACCTBOOKID, FACCTPOLICYID, FPARAMETERS)"
            + " VALUES ('SEC_PasswordPolicy', 0, 0, 0, '<SEC_PasswordPolicy><MinLength>6</MinLength><CharTypes>1,2</CharTypes></SEC_PasswordPolicy>')");
        long userId = ctx.UserId;
        string salt = ctx.Salt;
        try
        {
            Program.Call("IPasswordPolicyService", "SetUserValidDate", new JArray(8651, "Abcd1234", "0", ""));
            var user = DBUtils.ExecuteDynamicObject(ctx, "SELECT FPASSWORD, FMEMO FROM T_SEC_USER WHERE FUSERID = 8651")[0];
            JObject given = new JObject { ["FUserID"] = 8651, ["FName"] = "p51", ["FPassword"] = (string)user["FPASSWORD"], ["FMEMO"] = (string)user["FMEMO"], ["FISLOCK"] = "0" };
            Kingdee.BOS.Authentication.LoginResult Verify() => (Kingdee.BOS.Authentication.LoginResult)Program.Call("IPasswordPolicyService", "VerifyPassword", new JArray("Abcd1234", given));
            Assert.Equal(Kingdee.BOS.Authentication.LoginResultType.Successful, Verify().LoginResultType);
            // The login has made the user the session's, so the rule of the user's organisation applies: outside its dates the login is refused.
            DBUtils.Execute(ctx, "INSERT INTO T_SEC_TIMELIMITRULEAPPLY (FUSERID, FRULEID) VALUES (8651, 8651)");
            Assert.Contains("超出控制时段", Verify().Message);
            DBUtils.Execute(ctx, "UPDATE T_SEC_TIMELIMITRULE SET FENDTIME = now() + interval '1 day' WHERE FRULEID = 8651");
            Assert.Equal(Kingdee.BOS.Authentication.LoginResultType.Successful, Verify().LoginResultType);
            // With no policy stored, the login is refused for that reason.
            DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'SEC_PasswordPolicy'");
            cache.ClearRegion();
            Assert.Equal("系统没有定义密码策略，请联系管理员。", Verify().Message);
        }
        finally
        {
            ctx.UserId = userId;
            ctx.Salt = salt;
            DBUtils.Execute(ctx, "DELETE FROM T_BAS_SYSPARAMETER WHERE FPARAMETEROBJID = 'SEC_PasswordPolicy'");
            cache.ClearRegion();
        }
    }

    [Fact]
    public void ANewPasswordIsStoredWithANewSaltAndKeptInTheHistory()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID = 8641; DELETE FROM T_SEC_PASSWORDHISTORY WHERE FUSERID = 8641;"
            + " INSERT INTO T_SEC_USER (FUSERID, FNAME) VALUES (8641, 'p41')");
        Program.Call("IPasswordPolicyService", "SetUserValidDate", new JArray(8641, "Abc12345!", "0", ""));
        string salt = DBUtils.ExecuteScalar<string>(ctx, "SELECT FMEMO FROM T_SEC_USER WHERE FUSERID = 8641", null);
        Assert.False(string.IsNullOrEmpty(salt));
        string hash = DBUtils.ExecuteScalar<string>(ctx, "SELECT FPASSWORD FROM T_SEC_USER WHERE FUSERID = 8641", null);
        Assert.Equal(hash, DBUtils.ExecuteScalar<string>(ctx, "SELECT FPASSWORD FROM T_SEC_PASSWORDHISTORY WHERE FUSERID = 8641", null));
    }
}

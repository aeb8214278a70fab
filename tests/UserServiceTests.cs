using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Util;
using Newtonsoft.Json.Linq;
using Xunit;

// The user operations (UserService) as the host calls them by class name, on the user table T_SEC_USER.
public class UserServiceTests
{
    private readonly Context ctx = Program.Start();

    private void User(long id, string account, string password, string salt)
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID = " + id + "; INSERT INTO T_SEC_USER (FUSERID, FUSERACCOUNT, FPASSWORD, FMEMO) VALUES ("
            + id + ", '" + account + "', '" + password + "', '" + salt + "')");
    }

    private static ResultInfo Verify(long id, string password, bool encrypted)
    {
        return (ResultInfo)Program.Call("UserService", "VerifyUserPassword", new JArray(id, password, encrypted));
    }

    [Fact]
    public void VerifyPasswordSaltsAPlainPasswordComparesAnEncryptedOneAsGivenAndTellsAnUnknownUserFromAWrongPassword()
    {
        string stored = ConfidentialDataSecurityUtil.GenSecurityPW("pw-1", "salt-1");
        User(96001, "u96001", stored, "salt-1");
        Assert.True(Verify(96001, "pw-1", false).Successful);
        Assert.True(Verify(96001, stored, true).Successful);
        ResultInfo wrong = Verify(96001, "pw-2", false);
        Assert.False(wrong.Successful);
        Assert.Equal(3, wrong.ErrorCode);
        Assert.Equal(2, Verify(96999, "pw-1", false).ErrorCode);
    }

    [Fact]
    public void TheAccountOfTheCurrentUserIsUpdatedAndReadBack()
    {
        User(ctx.UserId, "old-account", "x", "s");
        Assert.True((bool)Program.Call("UserService", "UpdateUserAccount", new JArray("new-account")));
        Assert.Equal("new-account", Program.Call("UserService", "GetUserAccount", new JArray(ctx.UserId)));
    }

    [Fact]
    public void AMailAddressFindsItsUserAsGivenAndAnUnknownOneFindsNone()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID = 96002; INSERT INTO T_SEC_USER (FUSERID, FEMAIL) VALUES (96002, 'u96002@example.com')");
        Assert.Equal(96002L, Program.Call("UserService", "GetUserIdByPhoneORMail", new JArray("u96002@example.com")));
        Assert.Equal(0L, Program.Call("UserService", "GetUserIdByPhoneORMail", new JArray("nobody96002@example.com")));
    }
}

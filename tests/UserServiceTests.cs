using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using System.Collections.Generic;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.UserManager;
using Kingdee.BOS.BusinessEntity.Warn;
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

    [Fact]
    public void APassportBelongsToOneUserAndASessionShowsAPasswordChangedSinceItsLogin()
    {
        User(96003, "u96003", "x", "s");
        User(96004, "u96004", "x", "s");
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USERPASSPORT WHERE FUSERID IN (96003, 96004); DELETE FROM T_SEC_USERIDEPORT WHERE FUSERID = 96003; DELETE FROM T_SEC_PASSWORDHISTORY WHERE FUSERID = 96003");
        Program.Call("IUserService", "SaveUserPassport", new JArray(JObject.FromObject(new { UserID = 96003, PassportID = "pp96003" })));
        Program.Call("IUserService", "SaveUserPassport", new JArray(JObject.FromObject(new { UserID = 96004, PassportID = "pp96003" })));
        Assert.Null(Program.Call("IUserService", "GetUserPassportByUserID", new JArray(96003L)));
        Assert.Equal("pp96003", ((UserPassportInfo)Program.Call("IUserService", "GetUserPassportByUserID", new JArray(96004L))).PassportID);
        Assert.Equal("pp96003", DBUtils.ExecuteScalar<string>(ctx, "SELECT FKDPASSPORTID FROM T_SEC_USER WHERE FUSERID = 96004", ""));

        var service = new Kingdee.BOS.App.Core.BaseService.UserService();
        service.SaveUserPassportIDE(ctx, new UserPassportInfo { UserID = 96003, PassportID = "pp96003", AccessToken = "tok96003" });
        Assert.False(service.CheckUserPassportChange(ctx, "tok96003"));
        DBUtils.Execute(ctx, "INSERT INTO T_SEC_PASSWORDHISTORY (FHISTORYID, FUSERID, FPASSWORD, FCREATEDATE) VALUES (96003, 96003, 'p', now() + interval '1 minute')");
        Assert.True(service.CheckUserPassportChange(ctx, "tok96003"));
        Assert.False(service.CheckUserPassportChange(ctx, "no-such-token"));

        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USERPASSPORTACTIVATE WHERE FPASSPORTID = 'pp96003'");
        service.ActivateKdPassport(ctx, "pp96003");
        Assert.True(service.IsActivateKdPassport(ctx, "pp96003"));
        Assert.Equal("1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FISREGISTER FROM T_SEC_USER WHERE FUSERID = 96004", ""));
        Assert.Equal(new[] { 96004L }, service.ReverseActivation(ctx, new[] { 96003L, 96004L }));
        Assert.False(service.IsActivateKdPassport(ctx, "pp96003"));
        Assert.Null(Program.Call("IUserService", "GetUserPassportByUserID", new JArray(96004L)));
    }

    [Fact]
    public void MailsOfUsersComeWithTheirNames()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID = 96005; INSERT INTO T_SEC_USER (FUSERID, FNAME, FEMAIL) VALUES (96005, 'name96005', 'u96005@example.com')");
        var mails = (List<MailInfo>)Program.Call("UserService", "GetUserEmailsById", JArray.Parse("[[\"96005\"]]"));
        Assert.Equal("name96005", mails[0].UserName);
        Assert.Equal("u96005@example.com", mails[0].UserEMail);
    }

    [Fact]
    public void GroupsSkipSystemUsersFacesNeedAUserAndAnImageAndStaffLinksAreLogged()
    {
        User(97701, "u97701", "x", "s");
        User(16001, "u16001", "x", "s");
        var service = new Kingdee.BOS.App.Core.BaseService.UserService();
        Assert.True(((ResultInfo)Program.Call("UserService", "UpdateUserGroup", JArray.Parse("[[{UserID: 97701, ApplicationGroup: 'g1'}, {UserID: 16001, ApplicationGroup: 'g1'}]]"))).Successful);
        Assert.Equal("g1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FAPPGROUP FROM T_SEC_USER WHERE FUSERID = 97701", ""));
        Assert.Null(DBUtils.ExecuteScalar<string>(ctx, "SELECT FAPPGROUP FROM T_SEC_USER WHERE FUSERID = 16001", null));

        Assert.True(service.UpdateFaceImage(ctx, 97701, "iVBORw0KGgo=", "uid97701"));
        Assert.Equal("uid97701", DBUtils.ExecuteScalar<string>(ctx, "SELECT FFACEUID FROM T_SEC_USER WHERE FUSERID = 97701", ""));
        Assert.False(service.UpdateFaceImage(ctx, 0, "", ""));

        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USERSTAFFLOG WHERE FUSERID = 97701");
        service.WriteStaffUserLog(ctx, new StaffUserLog { UserId = 97701, Environment = "test", IsSucess = true, Description = "link ok" });
        service.WriteStaffUserLog(ctx, null);
        Assert.Equal("1link ok", DBUtils.ExecuteScalar<string>(ctx, "SELECT FSTATUS || FDESCRIPTION FROM T_SEC_USERSTAFFLOG WHERE FUSERID = 97701", ""));
    }

    [Fact]
    public void LogoffTimeGoesOnTheUsersNewestLoginOnly()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERLOGINSTATISTICS WHERE FUSERID = " + ctx.UserId + ";"
            + " INSERT INTO T_BAS_USERLOGINSTATISTICS (FID, FUSERID, FGSID, FLOGINTIME) VALUES (97711, " + ctx.UserId + ", '', now() - interval '3 hours'), (97712, " + ctx.UserId + ", '', now() - interval '1 hours')");
        Program.Call("UserService", "StatisticUserLogoff", new JArray());
        Assert.Equal(1L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_BAS_USERLOGINSTATISTICS WHERE FLOGOFFTIME IS NOT NULL AND FUSERID = " + ctx.UserId, 0L));
        Assert.Equal(97712L, DBUtils.ExecuteScalar<long>(ctx, "SELECT FID FROM T_BAS_USERLOGINSTATISTICS WHERE FLOGOFFTIME IS NOT NULL AND FUSERID = " + ctx.UserId, 0L));
    }

    [Fact]
    public void APhoneFindsItsUserAndAResetWritesANewSaltedHashThatVerifies()
    {
        User(96101, "acc96101", "old", "salt-96101");
        DBUtils.Execute(ctx, "UPDATE T_SEC_USER SET FPHONE = '13996101000' WHERE FUSERID = 96101");
        Assert.Equal(96101L, Program.Call("UserService", "GetUserIdByPhone", new JArray("13996101000")));
        Assert.True(((ResultInfo)Program.Call("UserService", "ResetUserPassword", new JArray(96101, "Abc#12345x"))).Successful);
        Assert.Equal(ConfidentialDataSecurityUtil.GenVSecurityPW("Abc#12345x", "salt-96101"),
            DBUtils.ExecuteScalar<string>(ctx, "SELECT FPASSWORD FROM T_SEC_USER WHERE FUSERID = 96101", null));
        Assert.True(Verify(96101, "Abc#12345x", false).Successful);
    }

    [Fact]
    public void StaffLinkSettingsComeFromTheUserFormsParameterObject()
    {
        var meta = Kingdee.BOS.Contracts.ServiceFactory.GetService<Kingdee.BOS.Contracts.IMetaDataService>(ctx);
        var info = ((Kingdee.BOS.Core.Metadata.FormMetadata)meta.Load(ctx, "Sec_UserOption")).BusinessInfo;
        var option = new Kingdee.BOS.Orm.DataEntity.DynamicObject(info.GetDynamicObjectType());
        option["FAddStaffToAddUser"] = true;
        string xml = new Kingdee.BOS.Serialization.DcxmlSerializer(new Kingdee.BOS.Serialization.DynamicObjectDcxmlBinder(info)).SerializeToString(option);
        new Kingdee.BOS.App.Core.UserParameterService().Save(ctx, "SEC_User", Kingdee.BOS.Core.FormConst.AdministratorID, xml, "UserParameter", false);
        new Kingdee.BOS.App.Core.UserParameterService().ClearCache(ctx, info, Kingdee.BOS.Core.FormConst.AdministratorID, "SEC_User");
        var config = (StaffUserConfig)Program.Call("UserService", "GetStaffUserConfig", new JArray());
        Assert.True(config.addUser);
        Assert.False(config.forbiddenUser);
    }

    [Fact]
    public void TheWatermarkFieldsOfAFormLeaveOutTheHiddenOnes()
    {
        var fields = (IDictionary<string, string>)Program.Call("UserService", "GetGlobalWatermarkFieldConfig", new JArray("SEC_User", new JArray("FName")));
        Assert.True(fields.ContainsKey("FUserAccount"));
        Assert.False(fields.ContainsKey("FName"));
    }

    [Fact]
    public void ASignetGoesThroughTheUserFormsSaveWhichTheLicenceRefusesAndBehindItIsStoredAndReadBack()
    {
        User(96011, "u96011", "", "");
        // Behind the check the save writes the user as UpdateSignetImage built it: the signet's bytes and path.
        Licence.Behind(ctx, "SEC_User", "Save", () =>
        {
            var e = Assert.Throws<System.Reflection.TargetInvocationException>(() => Program.Call("UserService", "UpdateSignetImage", new JArray(96011, "AQID", "s96011.png")));
            Assert.StartsWith("The licence does not allow the operation Save of SEC_User", e.InnerException.Message);
        }, new Kingdee.BOS.App.Core.Save(ctx));
        Assert.Equal("s96011.png", DBUtils.ExecuteScalar<string>(ctx, "SELECT FSIGNETPATH FROM T_SEC_USER WHERE FUSERID = 96011", null));
        var signet = (Kingdee.BOS.Orm.DataEntity.DynamicObject)Program.Call("UserService", "GetSignetImage", new JArray(96011));
        Assert.Equal(new byte[] { 1, 2, 3 }, signet["FSIGNET"]);
    }
}

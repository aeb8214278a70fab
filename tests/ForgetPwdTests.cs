using System;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.BaseService;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.ForgetPassword;
using Newtonsoft.Json.Linq;
using Xunit;

// IForgetPwdService (password reset requests and their codes) as the host resolves and calls it, on the PostgreSQL database of host/App.config.
public class ForgetPwdTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void ARequestIsSavedReadBackByGuidAndItsPhoneAndMailAreCheckedApart()
    {
        string guid = Guid.NewGuid().ToString("N");
        var service = new ForgetPwdService();
        service.SaveForgetPwdUser(ctx, new ForgetPwdUserInfo { Guid = guid, Dbid = "db1", UserID = 9405, UserName = "t4user", PhoneNumber = "13800000000", MailAddress = "t4@example.org" });

        ForgetPwdUserInfo read = (ForgetPwdUserInfo)Program.Call("IForgetPwdService", "GetFuserByGuid", new JArray(guid));
        Assert.Equal(9405, read.UserID);
        Assert.Equal("db1", read.Dbid);
        Assert.Equal("t4@example.org", read.MailAddress);

        Assert.False(service.IsPhoneOrMailChecked(ctx, guid, "0"));
        Assert.True(service.UpdateCheckedPhoneOrMail(ctx, guid, "0"));
        Assert.True(service.IsPhoneOrMailChecked(ctx, guid, "0"));
        Assert.False(service.IsPhoneOrMailChecked(ctx, guid, "1"));
        Assert.False(service.UpdateCheckedPhoneOrMail(ctx, "no-such-guid", "1"));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FORGETPWDUSER WHERE FUSERID = 9405");
    }

    [Fact]
    public void CodesSentAreCountedPerPhoneOrMailWithinTheDayFromTheGivenTime()
    {
        string guid = Guid.NewGuid().ToString("N");
        string phone = "t4" + guid.Substring(0, 10);
        var service = new ForgetPwdService();
        DateTime day = new DateTime(2026, 3, 1);
        service.SavePhoneToken(ctx, new TokenInfo { Token = "111", StartTime = day.AddHours(9), EndTime = day.AddHours(10), phoneNumber = phone }, guid);
        service.SavePhoneToken(ctx, new TokenInfo { Token = "222", StartTime = day.AddHours(23), EndTime = day.AddHours(24), phoneNumber = phone }, guid);
        service.SavePhoneToken(ctx, new TokenInfo { Token = "333", StartTime = day.AddDays(1), EndTime = day.AddDays(1).AddHours(1), phoneNumber = phone }, guid);
        service.SaveMailToken(ctx, new TokenInfo { Token = "444", StartTime = day.AddHours(9), EndTime = day.AddHours(10), mailAddress = phone }, guid);

        Assert.Equal(2, service.GetSendPhoneCodeTimes(ctx, phone, day));
        Assert.Equal(1, service.GetSendMailCodeTimes(ctx, phone, day));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FORGETPWDTOKEN WHERE FGUID = @g", new SqlParam("@g", KDDbType.AnsiString, guid));
    }

    [Fact]
    public void ACheckedCodeStaysCheckedUntilTheResetSucceedsAndEachResetIsCounted()
    {
        string guid = Guid.NewGuid().ToString("N");
        var service = new ForgetPwdService();
        DateTime now = DateTime.Now;
        service.SavePhoneToken(ctx, new TokenInfo { Token = "555", StartTime = now, EndTime = now.AddMinutes(5), phoneNumber = "t4p" }, guid);
        Assert.False((bool)Program.Call("IForgetPwdService", "IsTokenChecked", new JArray(guid)));
        Assert.True((bool)Program.Call("IForgetPwdService", "UpdateCheckedToken", new JArray(guid)));
        Assert.True(service.IsTokenChecked(ctx, guid));
        Assert.True(service.UpdateSuccessToken(ctx, guid));
        Assert.False(service.IsTokenChecked(ctx, guid));
        Assert.False(service.UpdateCheckedToken(ctx, "no-such-guid"));

        long before = DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(1) FROM T_BAS_FORGETPWDSTATISTIC WHERE FUSERID = 9406", 0L);
        service.ResetPwdStatistic(ctx, new ForgetPwdStatistic { UserID = 9406, SendMethor = "1", IsResetPwd = "1", STCTime = now });
        Assert.Equal(before + 1, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(1) FROM T_BAS_FORGETPWDSTATISTIC WHERE FUSERID = 9406", 0L));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_FORGETPWDTOKEN WHERE FGUID = @g", new SqlParam("@g", KDDbType.AnsiString, guid));
    }
}

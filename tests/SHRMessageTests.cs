using System;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// ISHRMessageService (the HR cloud's messages and logins) and IKingdeeCloudService (the licence cloud, unreachable here), as the host calls them.
public class SHRMessageTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void UnreadMessagesAreCountedAndMarkedRead()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_HRCLOUDLOG; INSERT INTO T_BAS_HRCLOUDLOG (FID, FISREAD, FSTATUS) VALUES (3401, '0', '1'), (3402, '1', '0')");
        Assert.False((bool)Program.Call("ISHRMessageService", "IsExistUnreadMsg", new JArray()));
        DBUtils.Execute(ctx, "INSERT INTO T_BAS_HRCLOUDLOG (FID, FISREAD, FSTATUS) VALUES (3403, '0', '0'), (3404, '0', '0')");
        Assert.True((bool)Program.Call("ISHRMessageService", "IsExistUnreadMsg", new JArray()));
        Assert.Equal(1, Program.Call("ISHRMessageService", "UpdateReadedMsg", new JArray("FID = 3403")));
        Assert.Equal(1, Program.Call("ISHRMessageService", "UpdateReadedMsg", new JArray("")));
        Assert.False((bool)Program.Call("ISHRMessageService", "IsExistUnreadMsg", new JArray()));
    }

    [Fact]
    public void PassportForbidStatusAndAcceptorAreRead()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_SIMPLEPASSPORT WHERE FAPPID = 'T3SHR'; DELETE FROM T_SEC_SIMPLEPASSPORT_S WHERE FID = 1");
        Assert.False((bool)Program.Call("ISHRMessageService", "IsSHRForbidden", new JArray()));
        Assert.Equal(0L, Program.Call("ISHRMessageService", "GetMsgAcceptor", new JArray()));
        DBUtils.Execute(ctx, "INSERT INTO T_SEC_SIMPLEPASSPORT (FAPPID, FID, FFORBIDSTATUS) VALUES ('T3SHR', 1, 'B'); INSERT INTO T_SEC_SIMPLEPASSPORT_S (FID, FMESSAGEACCEPTOR) VALUES (1, 3405)");
        Assert.True((bool)Program.Call("ISHRMessageService", "IsSHRForbidden", new JArray()));
        Assert.Equal(3405L, Program.Call("ISHRMessageService", "GetMsgAcceptor", new JArray()));
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_SIMPLEPASSPORT WHERE FAPPID = 'T3SHR'");
    }

    [Fact]
    public void LoginsOfTheDayAreCountedPerUser()
    {
        DateTime day = new DateTime(2026, 3, 4);
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERLOGINSTATISTICS WHERE FID BETWEEN 3401 AND 3409;"
            + " INSERT INTO T_BAS_USERLOGINSTATISTICS (FID, FUSERID, FLOGINTIME) VALUES (3401, 3401, '2026-03-04 08:00'), (3402, 3401, '2026-03-04 23:59'),"
            + " (3403, 3401, '2026-03-05 00:00'), (3404, 3402, '2026-03-04 09:00'), (3405, " + ctx.UserId + ", '2026-03-03 09:00')");
        Assert.Equal(2, Program.Call("ISHRMessageService", "TodayLoginTimes", new JArray(3401, day)));
        Assert.False((bool)Program.Call("ISHRMessageService", "IsTodayFirstTimeLogin", new JArray(day.AddDays(-1))));
        Assert.True((bool)Program.Call("ISHRMessageService", "IsTodayFirstTimeLogin", new JArray(day)));
    }

    [Fact]
    public void ActivateTypeIsRefusedWhileTheLicenceCloudIsUnreachable()
    {
        var first = (ResultInfo<int>)Program.Call("IKingdeeCloudService", "GetRegUserActivateType", new JArray("T3-product"));
        Assert.False(first.Successful);
        Assert.Equal(0, first.Result);
        Assert.Same(first, Program.Call("IKingdeeCloudService", "GetRegUserActivateType", new JArray("T3-product")));
    }
}

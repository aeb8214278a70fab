using System;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Core.Messages;
using Kingdee.BOS.App.Host;
using Xunit;

// ThirdPlatformMsgResendService: the failed messages it resends, and the run flag kept as a user parameter that guards the change-to-done resend.
public class ThirdPlatformMsgResendTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void ResendIsRefusedWhileTodaysRunFlagStandsAndReportsAnEmptyWindowOtherwise()
    {
        var parameters = new UserParameterService();
        var service = new ThirdPlatformMsgResendService();
        parameters.Save(ctx, "StaringResendThirdMSG", -1L, "{\"isStarting\":true,\"dt\":\"" + DateTime.Now.ToString("s") + "\"}", "UserParameter", true);
        var refused = service.ResendChangeTodoMessageByTimeLimit(ctx, -1);
        Assert.False(refused.Successful);
        Assert.Contains("正在执行中", refused.Message);

        // A flag left from an earlier day no longer blocks; a window starting tomorrow holds no failed messages.
        parameters.Save(ctx, "StaringResendThirdMSG", -1L, "{\"isStarting\":true,\"dt\":\"" + DateTime.Now.AddDays(-1).ToString("s") + "\"}", "UserParameter", true);
        var empty = service.ResendChangeTodoMessageByTimeLimit(ctx, -1);
        Assert.False(empty.Successful);
        Assert.Contains("不存在待办转已办失败的消息", empty.Message);
    }

    [Fact]
    public void FailedMessagesOfAKnownTypeWithFewerThanThreeResendsAreToBeResent()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_MOB_STDINTMSGRSNDLOG WHERE FID BETWEEN 7111 AND 7119; DELETE FROM T_MOB_STDINTMSGLOGSUBENTRY WHERE FDETAILID BETWEEN 7111 AND 7119;"
            + " DELETE FROM T_MOB_STDINTMSGLOGENTRY WHERE FENTRYID BETWEEN 7111 AND 7119; DELETE FROM T_MOB_STDINTMSGLOG WHERE FID BETWEEN 7111 AND 7119;"
            + " INSERT INTO T_MOB_STDINTMSGLOG (FID, FMSGTIME, FMSGTYPE, FMSGSOURCE) VALUES (7112, now(), 'Bogus', ''), (7111, now(), '5', ''), (7113, now(), '5', ''), (7114, now(), '5', ''), (7115, now(), '5', '1001'), (7116, now(), '5', '');"
            + " INSERT INTO T_MOB_STDINTMSGLOGENTRY (FENTRYID, FID, FRESULTCODE) VALUES (7112, 7112, -1), (7111, 7111, -1), (7113, 7113, -1), (7114, 7114, 0), (7115, 7115, -1), (7116, 7116, -1);"
            + " INSERT INTO T_MOB_STDINTMSGLOGSUBENTRY (FDETAILID, FENTRYID, FUSERID, FOPENID) VALUES (7112, 7112, 1, 'o'), (7111, 7111, 1, 'o'), (7113, 7113, 1, 'o'), (7114, 7114, 1, 'o'), (7115, 7115, 1, 'o');"
            + " INSERT INTO T_MOB_STDINTMSGRSNDLOG (FID, FENTRYID) VALUES (7111, 7111), (7112, 7113), (7113, 7113), (7114, 7113)");
        var logs = new ThirdPlatformMsgResendService().GetNeedRepeatLogInfos(ctx);
        Assert.Equal(new[] { 7111L, 7116L }, logs.Select(l => l.Id).Where(id => id > 7110 && id < 7120).OrderBy(id => id));
        // 7116's entry has no receiver rows: it is listed with none.
        Assert.Empty(logs.Single(l => l.Id == 7116).LogInfoEntries.Single().LogInfoEntryReceivers);
    }
}

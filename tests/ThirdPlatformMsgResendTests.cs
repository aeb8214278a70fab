using System;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Core.Messages;
using Kingdee.BOS.App.Host;
using Xunit;

// ThirdPlatformMsgResendService: the run flag kept as a user parameter guards the change-to-done resend.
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
}

using System;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.Messages;
using Kingdee.BOS.App.Core.ScheduleService;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Schedules;
using Xunit;

// MQMessageService runs the queued message's service with the message's own context and data.
public class MQMessageTests
{
    private readonly Context ctx = Program.Start();

    public class RecordingService : IAsyncService
    {
        public static object Seen;
        public void Excute(Context ctx, object arg)
        {
            if ("fail".Equals(arg)) throw new InvalidOperationException("fail");
            Seen = arg;
        }
        public string GetDataInfo(object arg) { return null; }
    }

    [Fact]
    public void QueuedServiceRunsWithTheMessageDataAndAFailureIsStillHandled()
    {
        var service = new MQMessageService();
        var msg = new AsyncMessage { Context = ctx, ServiceType = typeof(RecordingService).AssemblyQualifiedName, DataInfo = "tt10", MqMsgType = 'A' };
        RecordingService.Seen = null;
        // With no MQExecuteWaitTime configured the call returns at once and the work goes on in the background.
        Assert.True(service.ExcuteMessageService(ctx, msg));
        for (int i = 0; i < 50 && RecordingService.Seen == null; i++) System.Threading.Thread.Sleep(100);
        Assert.Equal("tt10", RecordingService.Seen);

        msg.DataInfo = "fail";
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_EXCEPTIONMQSTORE");
        Assert.True(service.ExcuteMessageService(ctx, msg));
        // The failed message is kept as a BOS_ExceptionMqStore bill with its type and sender.
        string stored = null;
        for (int i = 0; i < 50 && stored == null; i++, System.Threading.Thread.Sleep(100))
            stored = DBUtils.ExecuteScalar<string>(ctx, "SELECT FMQTYPE || FSENDUSERID || ':' || FSERVICETYPE FROM T_BOS_EXCEPTIONMQSTORE WHERE FMSGDATA LIKE '%fail%'");
        Assert.Equal("A" + ctx.UserId + ":" + msg.ServiceType, stored);
        msg.ServiceType = "No.Such.Service, Nowhere";
        Assert.True(service.ExcuteMessageService(ctx, msg));
        // A service that cannot be made is kept the same way, by the work the call left in the background, which ends before the next test.
        stored = null;
        for (int i = 0; i < 50 && stored == null; i++, System.Threading.Thread.Sleep(100))
            stored = DBUtils.ExecuteScalar<string>(ctx, "SELECT FSERVICETYPE FROM T_BOS_EXCEPTIONMQSTORE WHERE FSERVICETYPE = 'No.Such.Service, Nowhere'");
        Assert.Equal(msg.ServiceType, stored);
    }
}

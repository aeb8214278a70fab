using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.Messages;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.ThirdSystem;
using Kingdee.BOS.BusinessEntity.ThirdSystem.MessageLog;
using Newtonsoft.Json.Linq;
using Xunit;

// IThirdPlatformMsgService: the message log is read back as messages, platform entries and receivers; the platform itself is unreachable.
public class ThirdPlatformMsgTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void LogIsReadAsMessagesWithTheirFailedReceiversAndResendingSurvivesAnUnreachablePlatform()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_MOB_STDINTMSGLOGSUBENTRY WHERE FDETAILID BETWEEN 3601 AND 3609; DELETE FROM T_MOB_STDINTMSGLOGENTRY WHERE FENTRYID BETWEEN 3601 AND 3609;"
            + " DELETE FROM T_MOB_STDINTMSGLOG WHERE FID BETWEEN 3601 AND 3609;"
            + " INSERT INTO T_MOB_STDINTMSGLOG (FID, FMSGTYPE, FMSGTITLE, FTIMESTAMP, FBIZID) VALUES (3601, 'ChangeTodo', 'approve', 99, 'B1'), (3602, 'TextCard', 'other', 0, 'B2');"
            + " INSERT INTO T_MOB_STDINTMSGLOGENTRY (FENTRYID, FID, FPLATFORMTYPE, FEID, FRESULTCODE, FISSUCCESS) VALUES (3601, 3601, 'wx', 'E1', 40001, '0'), (3602, 3601, 'ding', 'E2', 0, '1'), (3603, 3602, 'wx', 'E1', 0, '1');"
            + " INSERT INTO T_MOB_STDINTMSGLOGSUBENTRY (FDETAILID, FENTRYID, FUSERID, FOPENID, FISSUCCESS) VALUES"
            + " (3601, 3601, 11, 'o11', '0'), (3602, 3601, 12, 'o12', '1'), (3603, 3602, 13, 'o13', '1'), (3604, 3603, 14, 'o14', '1')");

        var logs = (List<LogInfo>)Program.Call("IThirdPlatformMsgService", "GetLogInfosByWhereSql", new JArray("TMSIML.FID BETWEEN 3601 AND 3609 AND TMSIML.FBIZID = 'B1'"));
        LogInfo log = Assert.Single(logs);
        Assert.Equal(ThirdPlatformMsgType.ChangeTodo, log.MsgType);
        Assert.Equal(99, log.Timestamp);
        Assert.Equal(new[] { 3601L, 3602L }, log.LogInfoEntries.Select(e => e.EntryId).OrderBy(i => i));
        LogInfoEntry wx = log.LogInfoEntries.Single(e => e.EId == "E1");
        Assert.False(wx.IsSuccess);
        Assert.Equal(40001, wx.ResultCode);
        Assert.Equal(2, wx.LogInfoEntryReceivers.Count);

        var service = (ThirdPlatformMsgService)Program.GetService("IThirdPlatformMsgService", ctx);
        ThirdSysUserInfo receiver = Assert.Single(service.MappingRepeatSendMsgReceivers(log));
        Assert.Equal("o11", receiver.openId);
        Assert.Equal("wx", receiver.entryrole);
        service.RepeatSendMessage(ctx, log);
        service.MappingChangeTodoRealReceiversLogInfo(ctx, logs);
        Assert.Equal(new[] { "o11" }, log.LogInfoEntries.SelectMany(e => e.LogInfoEntryReceivers).Select(r => r.OpenId));
    }
}

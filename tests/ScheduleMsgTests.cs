using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core;
using Newtonsoft.Json.Linq;
using Xunit;

// IScheduleMsgService: a user's message settings for schedule types.
public class ScheduleMsgTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void SettingsAreTheUsersAndUserZeroIsTheCurrentUser()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SCHEDULEMSGCONFIG WHERE FSCHEDULETYPEID LIKE 'T3%';"
            + " INSERT INTO T_BAS_SCHEDULEMSGCONFIG (FSCHEDULETYPEID, FMSGTYPES, FMSGRECEIVER) VALUES ('T3A', 'mail,sms', 3501), ('T3B', 'im', 3502), ('T3C', 'mail', " + ctx.UserId + ")");
        var mine = (List<ScheduleMsgConfig>)Program.Call("IScheduleMsgService", "GetConfigInfoByUserId", new JArray(3501));
        ScheduleMsgConfig config = Assert.Single(mine);
        Assert.Equal("T3A", config.ScheduleTypeId);
        Assert.Equal("mail,sms", config.MsgTypes);
        var current = (List<ScheduleMsgConfig>)Program.Call("IScheduleMsgService", "GetConfigInfoByUserId", new JArray(0));
        Assert.Equal(new[] { "T3C" }, current.Where(c => c.ScheduleTypeId.StartsWith("T3")).Select(c => c.ScheduleTypeId));
    }
}

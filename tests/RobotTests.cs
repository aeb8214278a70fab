using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.Robot;
using Newtonsoft.Json.Linq;
using Xunit;

// IRobotService: the current user's robot message tasks, handed out one at a time.
public class RobotTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void APreparedTaskIsHandedOutOnceAndMarkedDoing()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_ROBOTMSGTASK WHERE FUSERID = @U OR FID IN (8601, 8602);"
            + " INSERT INTO T_BAS_ROBOTMSGTASK (FID, FUSERID, FSTATUS) VALUES (8601, @U, '1'), (8602, @U, '0')",
            new System.Collections.Generic.List<SqlParam> { new SqlParam("@U", KDDbType.Int64, ctx.UserId) });
        Assert.Equal(8601L, ((RobotTask)Program.Call("IRobotService", "GetRobotNextTask", new JArray())).Id);
        Assert.Null(Program.Call("IRobotService", "GetRobotNextTask", new JArray()));
        Assert.Equal(8602L, ((RobotTask)Program.Call("IRobotService", "GetCurrentUserWatingTask", new JArray())).Id);
        Assert.Equal("2", DBUtils.ExecuteScalar<string>(ctx, "SELECT FSTATUS FROM T_BAS_ROBOTMSGTASK WHERE FID = 8601", null));
        Assert.True((bool)Program.Call("IRobotService", "UptateRobotTaskStatus", new JArray(8602, 1)));
        Assert.Equal(8602L, ((RobotTask)Program.Call("IRobotService", "GetRobotNextTask", new JArray())).Id);
    }
}

using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// The scheduled run of delayed allocation syncs (SyncAllocateCallDelayService), by class name as the scheduler runs it.
public class SyncAllocateCallDelayTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void QueuedBaseDataIsDistributedPerFormAndLeavesNothingPending()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_SYNCALLOCATEDELAY WHERE FID IN (97401, 97402);"
            + " INSERT INTO T_ORG_SYNCALLOCATEDELAY (FID, FFORMID, FBASEDATAID, FALLOCATORID, FALLOCATEDATE, FSTATUS) VALUES (97401, 'F97401', '1', 1, now(), 0), (97402, 'F97402', '2', 1, now(), 0)");
        Program.Call("SyncAllocateCallDelayService", "Run", new JArray(new JObject { ["ScheduleId"] = "t7" }));
        Assert.Equal(0L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_ORG_SYNCALLOCATEDELAY WHERE FID IN (97401, 97402) AND FSTATUS = 0", -1L));
    }
}

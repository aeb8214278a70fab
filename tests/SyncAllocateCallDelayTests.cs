using System;
using System.IO;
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
        // The change of record 1 of the test base data (tests/data/BOS_TestAllocBase.sql) reaches its copy in org 9920 through the save, begun behind the licence check.
        string dir = Path.GetDirectoryName(new Uri(typeof(SyncAllocateCallDelayTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestAllocBase.sql")) + "; DELETE FROM T_ORG_SYNCALLOCATEDELAY WHERE FID IN (97401, 97402, 97403);"
            + " INSERT INTO T_ORG_SYNCALLOCATEDELAY (FID, FFORMID, FBASEDATAID, FALLOCATORID, FALLOCATEDATE, FSTATUS) VALUES (97401, 'F97401', '1', 1, now(), 0), (97402, 'F97402', '2', 1, now(), 0),"
            + " (97403, 'BOS_TestAllocBase', '1', 1, now(), 0)");
        Licence.Behind(ctx, "BOS_TestAllocBase", "Save", () => Program.Call("SyncAllocateCallDelayService", "Run", new JArray(new JObject { ["ScheduleId"] = "t7" })), new Kingdee.BOS.App.Core.Save(ctx));
        Assert.Equal("note changed, memo of 9920", DBUtils.ExecuteScalar<string>(ctx, "SELECT FNOTE || ', ' || FMEMO FROM T_TEST_ALLOCBASE WHERE FID = 2", null));
        Assert.Equal(0L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_ORG_SYNCALLOCATEDELAY WHERE FID IN (97401, 97402, 97403) AND FSTATUS = 0", -1L));
    }
}

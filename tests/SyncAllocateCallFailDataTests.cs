using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// SyncAllocateCallFailDataService.Run (a scheduled job) as the host resolves and calls it, on T_ORG_AUTOALLOCLOGINFO/DETAIL.
public class SyncAllocateCallFailDataTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void RunReadsOverduePendingEntriesAndLeavesOtherExecutionTypesInTheLog()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_AUTOALLOCLOGDETAIL WHERE FID IN (909101, 909102); DELETE FROM T_ORG_AUTOALLOCLOGINFO WHERE FID IN (909101, 909102);"
            + " INSERT INTO T_ORG_AUTOALLOCLOGINFO (FID, FOBJECTTYPEID, FEXCUTETYPE, FRUNSTATUS, FSYNCTIME, FSYNCCOUNT) VALUES"
            + " (909101, 'BD_MATERIAL', '9', 'I', LOCALTIMESTAMP - INTERVAL '2 hours', 1), (909102, 'BD_MATERIAL', '9', 'I', NULL, 1);"
            + " INSERT INTO T_ORG_AUTOALLOCLOGDETAIL (FID, FDETAILOBJECTID, FDETAILSTATUS) VALUES (909101, '100', 'I'), (909102, '101', 'I')");

        Program.Call("SyncAllocateCallFailDataService", "Run", new JArray(JValue.CreateNull()));

        Assert.Equal(2, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_ORG_AUTOALLOCLOGDETAIL WHERE FID IN (909101, 909102) AND FDETAILSTATUS = 'I'", 0));
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_AUTOALLOCLOGDETAIL WHERE FID IN (909101, 909102); DELETE FROM T_ORG_AUTOALLOCLOGINFO WHERE FID IN (909101, 909102)");
    }
}

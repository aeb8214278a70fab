using System;
using System.IO;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// Allocation sync as the host calls it, of changes and of forbidding, and its scheduled retry, on the test base data allocated to another organisation (tests/data/BOS_TestAllocBase.sql).
public class SyncAllocateTests
{
    private readonly Context ctx = Program.Start();

    public SyncAllocateTests()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(SyncAllocateTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestAllocBase.sql"))
            + "; DELETE FROM T_ORG_AUTOALLOCLOGDETAIL WHERE FID IN (SELECT FID FROM T_ORG_AUTOALLOCLOGINFO WHERE FOBJECTTYPEID = 'BOS_TestAllocBase');"
            + " DELETE FROM T_ORG_AUTOALLOCLOGINFO WHERE FOBJECTTYPEID = 'BOS_TestAllocBase'");
    }

    // The copy as the sync hands it to its save, which begins behind the licence check: the note follows the source (locked), the memo stays the copy's own.
    private string Copy()
    {
        return DBUtils.ExecuteScalar<string>(ctx, "SELECT FNOTE || ', ' || FMEMO || ', ' || FFORBIDSTATUS FROM T_TEST_ALLOCBASE WHERE FID = 2", null);
    }

    [Fact]
    public void AChangedRecordIsCopiedToItsAllocatedCopyAsItsPolicyLocksTheFields()
    {
        Licence.Behind(ctx, "BOS_TestAllocBase", "Save", () =>
        {
            Exception e = Assert.ThrowsAny<Exception>(() => Program.Call("SyncAllocateInfo", "UpdateAllocateTable", JArray.Parse("[[1],'BOS_TestAllocBase',null,'2026-01-01T00:00:00',0,0,null]")));
            Assert.Equal("The licence does not allow the operation Save of BOS_TestAllocBase: no licence server is reachable.", e.InnerException.Message);
        }, new Kingdee.BOS.App.Core.Save(ctx));
        Assert.Equal("note changed, memo of 9920, A", Copy());
        // The allocation link got its head source before the copy, and the run stays pending in the log for the scheduled retry.
        Assert.Equal("1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FHEADSOURCEID FROM T_ORG_BASEDATAALLOCATEENTRY WHERE FENTRYID = 'tab-1'", null));
        Assert.Equal("2 I 9920", DBUtils.ExecuteScalar<string>(ctx, "SELECT i.FEXCUTETYPE || ' ' || d.FDETAILSTATUS || ' ' || d.FALLOCATEORGID FROM T_ORG_AUTOALLOCLOGINFO i"
            + " JOIN T_ORG_AUTOALLOCLOGDETAIL d ON d.FID = i.FID WHERE i.FOBJECTTYPEID = 'BOS_TestAllocBase' AND d.FDETAILOBJECTID = '2'", null));
    }

    [Fact]
    public void AForbiddenRecordIsForbiddenInTheCopiesOfTargetsWhosePolicyFollowsItAndOnlyThere()
    {
        Licence.Behind(ctx, "BOS_TestAllocBase", "Forbid", () =>
        {
            Exception e = Assert.ThrowsAny<Exception>(() => Program.Call("SyncAllocateStatus", "UpdateAllocateTable", JArray.Parse("[[1],'BOS_TestAllocBase',null,'B','2026-01-01T00:00:00',0,0,null]")));
            Assert.Equal("The licence does not allow the operation Forbid of BOS_TestAllocBase: no licence server is reachable.", e.InnerException.Message);
        }, new Kingdee.BOS.App.Core.SetStatus(ctx), 2L);
        Assert.Equal("note before, memo of 9920, B", Copy());
        Assert.Equal("3", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FEXCUTETYPE, ',') FROM T_ORG_AUTOALLOCLOGINFO WHERE FOBJECTTYPEID = 'BOS_TestAllocBase'", null));
        DBUtils.Execute(ctx, "UPDATE T_ORG_BDCtrlTOrgEntry SET FISFORBIDDEN = '0' WHERE FTARGETORGENTRYID = 'tab-t'");
        Program.Call("SyncAllocateStatus", "UpdateAllocateTable", JArray.Parse("[[1],'BOS_TestAllocBase',null,'B','2026-01-01T00:00:00',0,0,null]"));
        Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_ORG_AUTOALLOCLOGINFO WHERE FOBJECTTYPEID = 'BOS_TestAllocBase'", 0));
    }

    [Fact]
    public void ASyncPendingForOverAnHourIsRunAgainByTheSchedule()
    {
        // Only this entry is overdue: older pending entries of other runs are dropped first.
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_AUTOALLOCLOGINFO WHERE FRUNSTATUS = 'I' AND FSYNCTIME < LOCALTIMESTAMP - INTERVAL '1 hour';"
            + " INSERT INTO T_ORG_AUTOALLOCLOGINFO (FID, FOBJECTTYPEID, FEXCUTETYPE, FRUNSTATUS, FSYNCTIME, FSYNCCOUNT) VALUES (909201, 'BOS_TestAllocBase', '2', 'I', LOCALTIMESTAMP - INTERVAL '2 hours', 1);"
            + " DELETE FROM T_ORG_AUTOALLOCLOGDETAIL WHERE FID = 909201; INSERT INTO T_ORG_AUTOALLOCLOGDETAIL (FID, FDETAILOBJECTID, FDETAILSTATUS) VALUES (909201, '2', 'I')");
        Licence.Behind(ctx, "BOS_TestAllocBase", "Save", () =>
        {
            Exception e = Assert.ThrowsAny<Exception>(() => Program.Call("SyncAllocateCallFailDataService", "Run", new JArray(JValue.CreateNull())));
            Assert.Equal("The licence does not allow the operation Save of BOS_TestAllocBase: no licence server is reachable.", e.InnerException.Message);
        }, new Kingdee.BOS.App.Core.Save(ctx));
        Assert.Equal("note changed, memo of 9920, A", Copy());
    }
}

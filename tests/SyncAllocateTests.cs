using System;
using System.IO;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// Allocation sync (base.md 5) as the host calls it, on the test base data allocated to another organisation (tests/data/BOS_TestAllocBase.sql).
public class SyncAllocateTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AChangedRecordIsCopiedToItsAllocatedCopyUpToTheSaveTheLicenceRefuses()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(SyncAllocateTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestAllocBase.sql"))
            + "; DELETE FROM T_ORG_AUTOALLOCLOGDETAIL WHERE FID IN (SELECT FID FROM T_ORG_AUTOALLOCLOGINFO WHERE FOBJECTTYPEID = 'BOS_TestAllocBase');"
            + " DELETE FROM T_ORG_AUTOALLOCLOGINFO WHERE FOBJECTTYPEID = 'BOS_TestAllocBase'");
        Exception e = Assert.ThrowsAny<Exception>(() => Program.Call("SyncAllocateInfo", "UpdateAllocateTable", JArray.Parse("[[1],'BOS_TestAllocBase',null,'2026-01-01T00:00:00',0,0,null]")));
        Assert.Equal("The licence does not allow the operation Save of BOS_TestAllocBase: no licence server is reachable.", e.InnerException.Message);
        // The allocation link got its head source before the copy, and the run stays pending in the log for the scheduled retry (job 6).
        Assert.Equal("1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FHEADSOURCEID FROM T_ORG_BASEDATAALLOCATEENTRY WHERE FENTRYID = 'tab-1'", null));
        Assert.Equal("2 I 9920", DBUtils.ExecuteScalar<string>(ctx, "SELECT i.FEXCUTETYPE || ' ' || d.FDETAILSTATUS || ' ' || d.FALLOCATEORGID FROM T_ORG_AUTOALLOCLOGINFO i"
            + " JOIN T_ORG_AUTOALLOCLOGDETAIL d ON d.FID = i.FID WHERE i.FOBJECTTYPEID = 'BOS_TestAllocBase' AND d.FDETAILOBJECTID = '2'", null));
    }
}

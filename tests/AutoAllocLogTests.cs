using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.Cache;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IAutoAllocLogService: the allocation log copied to its history tables once it outgrows the user parameter's count.
public class AutoAllocLogTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void TheLogIsCopiedToHistoryOnlyWhenSetUpAndLargerThanTheSetCount()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERPARAMETER WHERE FPARAMETEROBJID = 'AutoAllocLogBackupCount'; DELETE FROM T_ORG_AUTOALLOCLOGINFO_bk; DELETE FROM T_ORG_AUTOALLOCLOGINFO WHERE FID IN (97001, 97002)");
        // The parameter is read through the user-parameter cache, which an earlier run may have filled.
        KCacheManagerFactory.Instance.GetCacheManager(UserParameterUtils.RuturnUserParameterRegion(), ctx.GetDBCacheKey()).ClearRegion();
        Assert.False((bool)Program.Call("IAutoAllocLogService", "BackupToHistory", new JArray(0)));
        long rows = DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_ORG_AUTOALLOCLOGINFO", 0L);
        new UserParameterService().Save(ctx, "AutoAllocLogBackupCount", -1, "{\"count\":" + (rows + 1) + "}", "", false);
        DBUtils.Execute(ctx, "INSERT INTO T_ORG_AUTOALLOCLOGINFO (FID, FEXCUTETYPE) VALUES (97001, '2')");
        Assert.True((bool)Program.Call("IAutoAllocLogService", "BackupToHistory", new JArray(0)));
        Assert.Equal(0L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_ORG_AUTOALLOCLOGINFO_bk", 0L));
        DBUtils.Execute(ctx, "INSERT INTO T_ORG_AUTOALLOCLOGINFO (FID, FEXCUTETYPE) VALUES (97002, '2')");
        Assert.True((bool)Program.Call("IAutoAllocLogService", "BackupToHistory", new JArray(0)));
        Assert.Equal(rows + 2, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_ORG_AUTOALLOCLOGINFO_bk", 0L));
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_AUTOALLOCLOGINFO WHERE FID IN (97001, 97002); DELETE FROM T_BAS_USERPARAMETER WHERE FPARAMETEROBJID = 'AutoAllocLogBackupCount'");
    }
}

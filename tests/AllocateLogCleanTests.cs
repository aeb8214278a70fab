using Kingdee.BOS;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Cache;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// The scheduled clean-up of allocation logs (AllocateLogCleanService), run by its class name as the host runs a schedule.
public class AllocateLogCleanTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void LogsOlderThanTheKeptMonthsGoWithTheirDetailsAndLanguageRows()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_AUTOALLOCLOGINFO; DELETE FROM T_ORG_AUTOALLOCLOGINFO_L; DELETE FROM T_ORG_AUTOALLOCLOGDETAIL; DELETE FROM T_ORG_AUTOALLOCLOGDETAIL_L;"
            + " DELETE FROM T_BAS_USERPARAMETER WHERE FPARAMETEROBJID = 'AutoAllocLogBackupCount';"
            + " INSERT INTO T_BAS_USERPARAMETER (FID, FKEY, FUSERID, FPARAMETEROBJID, FPARAMETERS) VALUES ('t77p', '', -1, 'AutoAllocLogBackupCount', '{\"monthCount\":2,\"isSetCleanLog\":true}');"
            + " INSERT INTO T_ORG_AUTOALLOCLOGINFO (FID, FSTARTTIME) VALUES (7701, now() - interval '3 months'), (7702, now() - interval '1 month');"
            + " INSERT INTO T_ORG_AUTOALLOCLOGINFO_L (FPKID, FID, FLOCALEID) VALUES (77011, 7701, 2052), (77021, 7702, 2052);"
            + " INSERT INTO T_ORG_AUTOALLOCLOGDETAIL (FID, FAUTOALLOCLOGDETAILID) VALUES (7701, 77012), (7702, 77022);"
            + " INSERT INTO T_ORG_AUTOALLOCLOGDETAIL_L (FPKID, FAUTOALLOCLOGDETAILID, FLOCALEID) VALUES (77013, 77012, 2052), (77023, 77022, 2052)");
        // The parameter is read through the user-parameter cache, which an earlier run may have filled.
        KCacheManagerFactory.Instance.GetCacheManager(UserParameterUtils.RuturnUserParameterRegion(), ctx.GetDBCacheKey()).ClearRegion();
        Program.Call("AllocateLogCleanService", "Run", new JArray(new JObject()));
        Assert.Equal("7702", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FID::text, ',') FROM T_ORG_AUTOALLOCLOGINFO", ""));
        Assert.Equal("7702", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FID::text, ',') FROM T_ORG_AUTOALLOCLOGINFO_L", ""));
        Assert.Equal("7702", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FID::text, ',') FROM T_ORG_AUTOALLOCLOGDETAIL", ""));
        Assert.Equal("77022", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FAUTOALLOCLOGDETAILID::text, ',') FROM T_ORG_AUTOALLOCLOGDETAIL_L", ""));
    }

    // Switched off without a month count, nothing goes; a month count that is no number keeps the three months.
    [Theory]
    [InlineData("{\"isSetCleanLog\":false}", "7701,7702")]
    [InlineData("{\"monthCount\":\"x\"}", "7702")]
    public void TheParameterWithoutAValidMonthCountKeepsItsLogs(string parameter, string kept)
    {
        DBUtils.Execute(ctx, "DELETE FROM T_ORG_AUTOALLOCLOGINFO; DELETE FROM T_BAS_USERPARAMETER WHERE FPARAMETEROBJID = 'AutoAllocLogBackupCount';"
            + " INSERT INTO T_BAS_USERPARAMETER (FID, FKEY, FUSERID, FPARAMETEROBJID, FPARAMETERS) VALUES ('t77p', '', -1, 'AutoAllocLogBackupCount', '" + parameter + "');"
            + " INSERT INTO T_ORG_AUTOALLOCLOGINFO (FID, FSTARTTIME) VALUES (7701, now() - interval '4 months'), (7702, now() - interval '1 month')");
        KCacheManagerFactory.Instance.GetCacheManager(UserParameterUtils.RuturnUserParameterRegion(), ctx.GetDBCacheKey()).ClearRegion();
        Program.Call("AllocateLogCleanService", "Run", new JArray(new JObject()));
        Assert.Equal(kept, DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FID::text, ',' ORDER BY FID) FROM T_ORG_AUTOALLOCLOGINFO", ""));
    }
}

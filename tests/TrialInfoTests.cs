using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.Trial;
using Kingdee.BOS.Util;
using Newtonsoft.Json.Linq;
using Xunit;

// ITrialInfoService with no licence: the trial rows as the service reads them, behind the trial check.
public class TrialInfoTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void TrialsWithoutAValidEndAreMarkedExpiredAndListedWithTheirLocaleName()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_TRIALINFO_L WHERE FID LIKE 'T5%'; DELETE FROM T_BAS_TRIALINFO WHERE FID LIKE 'T5%';"
            + " INSERT INTO T_BAS_TRIALINFO (FID, FNUMBER, FFORMID, FSTATUS, FENDTIME, FAPPLYUSER) VALUES ('T5A', 'T5N', 'BAS_Regulation', 'not-encrypted', 'not-encrypted', 7), ('T5B', 'T5N', 'T5_FORM', '', '', 0);"
            + " INSERT INTO T_BAS_TRIALINFO_L (FPKID, FID, FLOCALEID, FNAME) VALUES ('T5A-L', 'T5A', " + ctx.UserLocale.LCID + ", '合并报表')");
        CacheUtil.ClearCache(ctx.DBId, "TrialInfo", "TrialInfoCache" + ctx.UserLocale.LCID);

        var all = (List<TrialInfo>)Program.Call("ITrialInfoService", "GetAllUsefulTrialInfo", new JArray(true));
        TrialInfo regulation = all.Single(t => t.FID == "T5A");
        Assert.Equal("2", regulation.Status);
        Assert.Equal("合并报表", regulation.Name);
        Assert.Equal(7, regulation.ApplyUser);
        Assert.NotEqual("not-encrypted", DBUtils.ExecuteScalar<string>(ctx, "SELECT FSTATUS FROM T_BAS_TRIALINFO WHERE FID = 'T5A'", ""));
        Assert.Equal("2", ((TrialInfo)Program.Call("ITrialInfoService", "GetTrialInfo", new JArray("T5_FORM"))).Status);
    }

    [Fact]
    public void FormIdsOfATrialNumberAreReadOnce()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_TRIALINFO WHERE FID LIKE 'T5C%';"
            + " INSERT INTO T_BAS_TRIALINFO (FID, FNUMBER, FFORMID) VALUES ('T5C1', 'T5NUM', 'F1'), ('T5C2', 'T5NUM', 'F2')");
        CacheUtil.ClearCache(ctx.DBId, "TrialInfo", "T5NUM");
        var ids = (List<string>)Program.Call("ITrialInfoService", "GetAllTrialFormId", new JArray("T5NUM"));
        Assert.Equal(new[] { "F1", "F2" }, ids.OrderBy(i => i));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_TRIALINFO WHERE FID LIKE 'T5C%'");
        Assert.Equal(2, ((List<string>)Program.Call("ITrialInfoService", "GetAllTrialFormId", new JArray("T5NUM"))).Count);
    }

    [Fact]
    public void ANewTrialIsWrittenWithItsNameInTheUsersLanguage()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_TRIALINFO_L WHERE FID IN (SELECT FID FROM T_BAS_TRIALINFO WHERE FFORMID = 'T5W'); DELETE FROM T_BAS_TRIALINFO WHERE FFORMID = 'T5W'");
        Program.Call("TrialInfoWriter", "UpdateOrInsertTrialInfo", JArray.Parse("[[{FormId: 'T5W', Number: 'T5WN', Name: '试用功能', EndTime: '2027-01-01T00:00:00', Status: '0'}]]"));
        Assert.Equal("试用功能", DBUtils.ExecuteScalar<string>(ctx, "SELECT L.FNAME FROM T_BAS_TRIALINFO H JOIN T_BAS_TRIALINFO_L L ON L.FID = H.FID WHERE H.FFORMID = 'T5W' AND L.FLOCALEID = " + ctx.UserLocale.LCID, ""));
    }
}

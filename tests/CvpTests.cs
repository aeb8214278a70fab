using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Cvp;
using Newtonsoft.Json.Linq;
using Xunit;

// ICvpService (database field encryption): the whitelist of fields that may be encrypted, as the host resolves and calls it.
public class CvpTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AFieldIsWhitelistedOnceAndAFieldAddedAgainIsNamed()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_CVPWHITELIST WHERE FOBJECTTYPEID = 'F97101'");
        JArray args = JArray.Parse("[{Items: [{FormId: 'F97101', FieldKey: 'FPHONE'}]}]");
        Assert.Null(((CvpActivateResult)Program.Call("ICvpService", "CreateCvpWhiteList", args)).Message);
        args = JArray.Parse("[{Items: [{FormId: 'F97101', FieldKey: 'FPHONE'}, {FormId: 'F97101', FieldKey: 'FMAIL'}]}]");
        var again = (CvpActivateResult)Program.Call("ICvpService", "CreateCvpWhiteList", args);
        Assert.True(again.Success);
        Assert.Contains("FPHONE", again.Message);
        Assert.Equal(2L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_BOS_CVPWHITELIST WHERE FOBJECTTYPEID = 'F97101' AND FISENABLE = 0", 0L));
    }

    [Fact]
    public void AnExistingKeyIsNotCreatedAgainAndAnUnknownOneIsNotRefreshed()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_CVPMJKI WHERE FID = 'k18'; INSERT INTO T_BOS_CVPMJKI (FID, FNAME) VALUES ('k18', 'key 18')");
        Assert.False((bool)Program.Call("ICvpService", "CreateCvpSetting", JArray.Parse("[{\"Id\":\"k18\",\"Name\":\"again\"}]")));
        var e = Assert.ThrowsAny<System.Exception>(() => Program.Call("ICvpService", "RefreshRoot", new JArray("k18-none")));
        Assert.Contains("数据不存在", (e.InnerException ?? e).Message);
        // A new key needs the platform's hidden key material, which is not decoded here: it is refused and nothing is stored.
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_CVPMJKI WHERE FID = 'k18n'");
        Assert.ThrowsAny<System.Exception>(() => Program.Call("ICvpService", "CreateCvpSetting", JArray.Parse("[{\"Id\":\"k18n\",\"Name\":\"new\"}]")));
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(*) FROM T_BOS_CVPMJKI WHERE FID = 'k18n'", -1));
    }
}

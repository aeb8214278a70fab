using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// ICustomLayoutService.GetUserDefaultCustomLayouts as the host resolves and calls it, on T_BAS_USERPARAMETER.
public class CustomLayoutTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void DefaultLayoutsAreTheIdsInTheUsersTaggedParameterOfTheForm()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERPARAMETER WHERE FID IN ('t9cl1', 't9cl2');"
            + " INSERT INTO T_BAS_USERPARAMETER (FID, FKEY, FUSERID, FPARAMETEROBJID, FPARAMETERS) VALUES"
            + " ('t9cl1', 'DefaultCustomLayout', " + ctx.UserId + ", 't9_form1', '<DefaultCustomLayout>a1,,b2</DefaultCustomLayout>'),"
            + " ('t9cl2', 'DefaultCustomLayout', " + ctx.UserId + ", 't9_form2', '<DefaultCustomLayout>')");
        var ids = (List<string>)Program.Call("ICustomLayoutService", "GetUserDefaultCustomLayouts", new JArray("t9_form1"));
        Assert.Equal(new[] { "a1", "b2" }, ids);
        Assert.Empty((List<string>)Program.Call("ICustomLayoutService", "GetUserDefaultCustomLayouts", new JArray("t9_form2")));
        Assert.Empty((List<string>)Program.Call("ICustomLayoutService", "GetUserDefaultCustomLayouts", new JArray("t9_form3")));
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERPARAMETER WHERE FID IN ('t9cl1', 't9cl2')");
    }

    [Fact]
    public void APresetLayoutOrAnotherUsersOneIsNotDeleted()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_BILLFORMPARAMETER WHERE FID IN ('t9l1', 't9l2');"
            + " INSERT INTO T_BAS_BILLFORMPARAMETER (FID, FFORMID, FUSERID) VALUES ('t9l1', 't9_form1', -1), ('t9l2', 't9_form1', 77)");
        var preset = Assert.ThrowsAny<System.Exception>(() => Program.Call("ICustomLayoutService", "Delete", new JArray("t9l1", "BOS_BillFormParameter")));
        Assert.Contains("系统预置", (preset.InnerException ?? preset).Message);
        var shared = Assert.ThrowsAny<System.Exception>(() => Program.Call("ICustomLayoutService", "Delete", new JArray("t9l2", "BOS_BillFormParameter")));
        Assert.Contains("其他人共享", (shared.InnerException ?? shared).Message);
        Assert.Equal(2, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_BILLFORMPARAMETER WHERE FID IN ('t9l1', 't9l2')", 0));
    }

    [Fact]
    public void SettingADefaultLayoutLeavesTheDefaultsOfTheUsersOtherFormsAlone()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_BILLFORMPARAMETER WHERE FID IN ('t9d1', 't9d2');"
            + " INSERT INTO T_BAS_BILLFORMPARAMETER (FID, FFORMID, FUSERID, FISDEFAULT) VALUES ('t9d1', 'SEC_User', " + ctx.UserId + ", '0'), ('t9d2', 't9_form2', " + ctx.UserId + ", '1')");
        Program.Call("ICustomLayoutService", "SetDefaultLayout", new JArray("t9d1", "SEC_User"));
        Assert.Equal("t9d1,t9d2", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FID, ',' ORDER BY FID) FROM T_BAS_BILLFORMPARAMETER WHERE FID IN ('t9d1', 't9d2') AND FISDEFAULT = '1'", null));
    }
}

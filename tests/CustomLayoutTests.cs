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
}

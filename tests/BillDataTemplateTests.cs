using System;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IBillDataTemplateService: users' bill data templates, one default a form, renamed in every locale; deleting is refused.
public class BillDataTemplateTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void OneTemplateOfAFormIsTheDefaultAndRenamingReachesEveryLocale()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_BILLDATATEMPLATE WHERE FID BETWEEN 2361 AND 2369; DELETE FROM T_BAS_BILLDATATEMPLATE_L WHERE FID BETWEEN 2361 AND 2369;"
            + " INSERT INTO T_BAS_BILLDATATEMPLATE VALUES (2361, 'T23_BILL', 1, '1', 'a'), (2362, 'T23_BILL', 1, '0', 'b'), (2363, 'T23_OTHER', 1, '1', 'c');"
            + " INSERT INTO T_BAS_BILLDATATEMPLATE_L VALUES (2361, 2361, 2052, 'A'), (2362, 2362, 2052, 'B'), (2363, 2362, 1033, 'B')");
        Program.Call("IBillDataTemplateService", "SetDefaultDataTemplate", new JArray("2362", "T23_BILL"));
        Assert.Equal("2362,2363", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FID::text, ',' ORDER BY FID) FROM T_BAS_BILLDATATEMPLATE WHERE FID BETWEEN 2361 AND 2369 AND FISDEFAULT = '1'"));
        Program.Call("IBillDataTemplateService", "UpdateTemplateName", new JArray("2362", "renamed"));
        Assert.Equal(2L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_BAS_BILLDATATEMPLATE_L WHERE FID = 2362 AND FNAME = 'renamed'", 0));
        var refused = Assert.Throws<TargetInvocationException>(() => Program.Call("IBillDataTemplateService", "Delete", new JArray("2361", new JObject())));
        Assert.IsType<NotSupportedException>(refused.InnerException);
    }

    [Fact]
    public void SettingADefaultTemplateLeavesTheDefaultOfAnotherUser()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_BILLDATATEMPLATE WHERE FID IN (2371, 2372);"
            + " INSERT INTO T_BAS_BILLDATATEMPLATE VALUES (2371, 'T23_SHARED', " + ctx.UserId + ", '0', 'a'), (2372, 'T23_SHARED', " + (ctx.UserId + 1) + ", '1', 'b')");
        Program.Call("IBillDataTemplateService", "SetDefaultDataTemplate", new JArray("2371", "T23_SHARED"));
        Assert.Equal("2371,2372", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FID::text, ',' ORDER BY FID) FROM T_BAS_BILLDATATEMPLATE WHERE FID IN (2371, 2372) AND FISDEFAULT = '1'"));
    }
}

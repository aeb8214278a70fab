using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.CvpManage;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Cvp.Mk;
using Newtonsoft.Json.Linq;
using Xunit;

// CvpMkService.GetMkRule on the rule rows of db/30_cvpmk.sql.
public class CvpMkTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AuditedRuleOfATypeGathersOneDetailPerSettingAndUnknownTypesAreEmpty()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_CvpMkRule WHERE FID LIKE 'tt10%'; DELETE FROM T_BOS_CvpMkRuleEntry WHERE FID LIKE 'tt10%'; DELETE FROM T_BOS_CvpMkRuleSetting WHERE FID LIKE 'tt10%';"
            + " INSERT INTO T_BOS_CvpMkRule VALUES ('tt10r1', 'tt10type', 'C'), ('tt10r2', 'tt10type', 'A');"
            + " INSERT INTO T_BOS_CvpMkRuleEntry VALUES ('e1', 'tt10r1', 'tt10s1'), ('e2', 'tt10r1', 'tt10s2'), ('e3', 'tt10r2', 'tt10s1');"
            + " INSERT INTO T_BOS_CvpMkRuleSetting VALUES ('tt10s1', '1', 'mode1', '****'), ('tt10s2', '0', 'mode2', '##')");
        var rule = (CvpMkRuleInfo)Program.Call("ICvpMkService", "GetMkRule", new JArray("tt10type"));
        Assert.Equal("tt10type", rule.MkType);
        Assert.Equal("tt10r1", rule.RuleId);
        Assert.Equal(new[] { "mode1", "mode2" }, rule.MkRules.Select(d => d.MkMode).OrderBy(m => m));

        var none = new CvpMkService().GetMkRule(ctx, "tt10none");
        Assert.Null(none.MkType);
        Assert.Empty(none.MkRules);
    }
}

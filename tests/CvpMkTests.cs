using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.CvpManage;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Cvp.Mk;
using Newtonsoft.Json.Linq;
using Xunit;

// CvpMkService (field masking) on the rule rows of db/30_cvpmk.sql and its field form, whose saves begin behind the licence check.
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

    [Fact]
    public void AFieldsSchemeIsSavedThroughItsFormAndItsMaskTypeAndNewFieldsBehindTheLicence()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_CVPMKFIELDS WHERE FID = 'mf22' OR FOBJECTID = 'T22_FORM'; DELETE FROM T_BOS_CVPMKSCHEME WHERE FID = 'mf22';"
            + " INSERT INTO T_BOS_CVPMKFIELDS (FID, FMKTYPE, FOBJECTID, FFIELDKEY) VALUES ('mf22', 'mt0', 'T22_FORM', 'FPHONE'); INSERT INTO T_BOS_CVPMKSCHEME (FENTRYID, FID) VALUES (2201, 'mf22')");
        Assert.True((bool)Program.Call("ICvpMkService", "SaveMkScheme", JArray.Parse("[[{\"Id\":\"mf22\",\"FormId\":\"T22_FORM\",\"MkForm\":\"1\",\"MkExport\":\"0\",\"MkPrint\":\"1\",\"MkWebAPI\":\"0\"}]]")));
        Assert.Equal("1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FMKFORM FROM T_BOS_CVPMKSCHEME WHERE FID = 'mf22'", null));
        foreach (string[] call in new[] { new[] { "SaveFieldMkType", "[{\"mf22\":\"mt22\"}]" }, new[] { "SaveMkFieldSet", "[{\"FormId\":\"T22_FORM\",\"MkTypeId\":\"mt22\",\"FieldKeys\":[\"FPHONE\",\"FEMAIL\"]}]" } })
        {
            Licence.Behind(ctx, "BOS_CVPMkFieldModel", "Save", () => Assert.Contains("licence", Assert.ThrowsAny<System.Exception>(() => Program.Call("ICvpMkService", call[0], JArray.Parse(call[1]))).GetBaseException().Message),
                new Kingdee.BOS.App.Core.Save(ctx));
        }
        // The stored field takes its new mask type; of the fields set, only the one not yet stored is added.
        Assert.Equal("FEMAIL mt22,FPHONE mt22", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FFIELDKEY || ' ' || FMKTYPE, ',' ORDER BY FFIELDKEY) FROM T_BOS_CVPMKFIELDS WHERE FOBJECTID = 'T22_FORM'", null));
    }
}

using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Regular;
using Newtonsoft.Json.Linq;
using Xunit;

// IRegularService: rules, their trigger actions and the warning schemes that use them.
public class RegularTests
{
    private readonly Context ctx = Program.Start();

    public RegularTests()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_REGULATION WHERE FID LIKE 't2-%'; DELETE FROM T_BAS_REGULATION_L WHERE FID LIKE 't2-%';"
            + " INSERT INTO T_BAS_REGULATION VALUES ('t2-r1', 'R001', 'BD_MATERIAL', '12', 'c1', 'c2', 'AND'), ('t2-r2', 'R002', 'BD_MATERIAL', 'x', '', '', '');"
            + " INSERT INTO T_BAS_REGULATION_L (FID, FLOCALEID, FREGULARNAME) VALUES ('t2-r1', 2052, '规则一'), ('t2-r1', 1033, 'Rule one'), ('t2-r2', 1033, 'Rule two')");
    }

    [Fact]
    public void RuleModelIsReadInTheUserLocaleWithAnEmptyNameWithoutOne()
    {
        var model = (RegularModel)Program.Call("IRegularService", "GetRegularModel", new JArray { "t2-r1" });
        Assert.Equal("t2-r1", model.RegularId);
        Assert.Equal("R001", model.RegularNumber);
        Assert.Equal("规则一", model.RegularName);
        Assert.Equal(12, model.SubSysid);
        Assert.Equal("AND", model.ChoseCondition);
        var noName = (RegularModel)Program.Call("IRegularService", "GetRegularModel", new JArray { "t2-r2" });
        Assert.Equal("t2-r2/R002/", noName.RegularId + "/" + noName.RegularNumber + "/" + noName.RegularName);
    }

    [Fact]
    public void TriggerActionsOfARuleAreListed()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_REGTRIGGERSELECT WHERE FREGULARID LIKE 't2-%';"
            + " INSERT INTO T_BAS_REGTRIGGERSELECT VALUES ('t2-t1', 't2-r1', 'Save'), ('t2-t2', 't2-r1', 'Audit'), ('t2-t3', 't2-r2', 'Delete')");
        var actions = (List<string>)Program.Call("IRegularService", "GetRegularTriggerActiong", new JArray { "t2-r1" });
        actions.Sort();
        Assert.Equal(new[] { "Audit", "Save" }, actions);
        Assert.Empty((List<string>)Program.Call("IRegularService", "GetRegularTriggerActiong", new JArray { "t2-none" }));
    }

    [Fact]
    public void RuleReferencesAreTheSubmittedOrAuditedSchemesUsingIt()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_RTWARNSLRULE WHERE FID LIKE 't2-%'; DELETE FROM T_BAS_RTIMEWARNSOLUTION WHERE FID LIKE 't2-%'; DELETE FROM T_BAS_RTIMEWARNSOLUTION_L WHERE FID LIKE 't2-%';"
            + " INSERT INTO T_BAS_RTWARNSLRULE (FID, FRULEID) VALUES ('t2-s1', 't2-r1'), ('t2-s2', 't2-r1'), ('t2-s3', 't2-r1');"
            + " INSERT INTO T_BAS_RTIMEWARNSOLUTION VALUES ('t2-s1', 'SL001', 'C'), ('t2-s2', 'SL002', 'A'), ('t2-s3', 'SL003', 'B');"
            + " INSERT INTO T_BAS_RTIMEWARNSOLUTION_L (FID, FLOCALEID, FNAME) VALUES ('t2-s1', 2052, '方案一'), ('t2-s3', 1033, 'Scheme three')");
        var refs = (List<RegularRefModel>)Program.Call("IRegularService", "GetRegularRef", new JArray { "t2-r1" });
        refs.Sort((a, b) => string.CompareOrdinal(a.SlBillNo, b.SlBillNo));
        Assert.Equal(new[] { "SL001", "SL003" }, refs.ConvertAll(r => r.SlBillNo));
        Assert.Equal("方案一", refs[0].SlName);
        Assert.Equal("", refs[1].SlName);
        Assert.Equal("R001", refs[1].RegularNumber);
        Assert.Equal("规则一", refs[1].RegularName);
    }

    [Fact]
    public void ClearingTheCacheOfAnObjectTypeForgetsItsWarningSwitch()
    {
        var cache = new Kingdee.BOS.App.Core.RealTimeWarn.Cache.WarnObjectDataCache(ctx, "t2-BD_X");
        cache.SetIsEnabledWarn(true);
        Assert.True(cache.IsEnabledWarn());
        Program.Call("IRegularService", "ClearCache", new JArray { "t2-BD_X" });
        Assert.False(cache.IsEnabledWarn());
    }
}

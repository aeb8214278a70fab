using System;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Deploy;
using Newtonsoft.Json.Linq;
using Xunit;

// IDeployMetaService loading and saving deployed write-back and conversion rules in their tables, as the host calls it.
public class DeployMetaTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AWriteBackRuleLoadsWithItsFlagsAndNamesAndAnotherModelTypeIsNotServed()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BF_WRITEBACKRULE WHERE FID = 'wb96501'; DELETE FROM T_BF_WRITEBACKRULE_L WHERE FID = 'wb96501'; DELETE FROM T_BF_WRITEBACKRULECUST WHERE FID = 'wb96501';"
            + " INSERT INTO T_BF_WRITEBACKRULE (FID, FMODELTYPEID, FKERNELXML, FDEVTYPE, FSOURCEFORMID, FTARGETFORMID, FAUTOFITFREEFLOW, FAUTOFITALLFLOWS) VALUES ('wb96501', 780, '<x/>', 0, 'SAL_SaleOrder', 'SAL_OUTSTOCK', '1', '0');"
            + " INSERT INTO T_BF_WRITEBACKRULE_L (FID, FLOCALEID, FNAME, FKERNELXMLLANG) VALUES ('wb96501', 2052, '出库反写', '<l/>'), ('wb96501', 1033, 'stock write-back', '<en/>');"
            + " INSERT INTO T_BF_WRITEBACKRULECUST (FID, FENTRYID, FFORBIDSTATUS) VALUES ('wb96501', 'wb96501', 'A')");
        var rule = (DeployWriteBackRuleMetaInfo)Program.Call("IDeployMetaService", "Load", new JArray(780, "wb96501"));
        Assert.Equal("SAL_OUTSTOCK", rule.TargetFormId);
        Assert.True(rule.AutoFitFreeFlow);
        Assert.False(rule.AutoFitAllFlows);
        Assert.Equal("<x/>", rule.MetaXml[2052]);
        Assert.Equal("<en/>", rule.MetaXml[1033]);
        Assert.Equal("stock write-back", rule.Name[1033]);
        Assert.Throws<NotImplementedException>(() => new Kingdee.BOS.App.Core.Deploy.DeployMetaService().Load(ctx, 500, "wb96501"));
    }

    [Fact]
    public void AConversionRuleSavedFromTheHostLoadsBackWithItsFormsAndName()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_CONVERTRULE_L WHERE FID = 'cr96502'; DELETE FROM T_META_CONVERTRULE WHERE FID = 'cr96502'");
        Program.Call("IDeployMetaService", "Save", JArray.Parse("[{Id:'cr96502',ModelTypeId:790,SourceFormId:'S49',TargetFormId:'T49',Status:'1',IsDefault:true,Invisible:false,"
            + "MetaXml:{'2052':'<x49/>'},Name:{'2052':'规则49'}}]"));
        var rule = (DeployConvertRuleMetaInfo)Program.Call("IDeployMetaService", "Load", new JArray(790, "cr96502"));
        Assert.Equal("T49", rule.TargetFormId);
        Assert.True(rule.IsDefault);
        Assert.Equal("<x49/>", rule.MetaXml[2052]);
        Assert.Equal("规则49", rule.Name[2052]);
    }
}

using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.Target;
using Kingdee.BOS.Core.Target;
using Newtonsoft.Json.Linq;
using Xunit;

// Indicators through ITargetService: indicator TGT1 (with a dimension and values) and TGT2 (no calculation schedule), both bound to object TGOBJ.
public class TargetTests
{
    private readonly Context ctx = Program.Start();

    public TargetTests()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_TARGETSETTING WHERE FID LIKE 'TGT%'; DELETE FROM T_BAS_TARGETSETTING_L WHERE FID LIKE 'TGT%';"
            + " DELETE FROM T_BAS_OBJECTDIMEN WHERE FID LIKE 'TG%'; DELETE FROM T_BAS_TARGETUSEOBJ WHERE FID LIKE 'TG%'; DELETE FROM T_BAS_TARGETUSEOBJ_L WHERE FENTRYID LIKE 'TG%';"
            + " DELETE FROM T_BAS_TARGETOUTDIMEN WHERE FID LIKE 'TGT%'; DELETE FROM T_BAS_TARGETOUTDIMEN_L WHERE FENTRYID LIKE 'TG%'; DELETE FROM T_BAS_TARGETVALUE WHERE FID LIKE 'TG%';"
            + " INSERT INTO T_BAS_TARGETSETTING (FID, FTARGETNUMBER, FISRUN, FSTATUS, FTARGETVALUETYPE) VALUES ('TGT1', 'IND001', '1', '0', '1'), ('TGT2', 'IND002', '1', '0', '1');"
            + " INSERT INTO T_BAS_TARGETSETTING_L (FPKID, FID, FLOCALEID, FTARGETNAME) VALUES ('TGL1', 'TGT1', " + ctx.UserLocale.LCID + ", '销售额');"
            + " INSERT INTO T_BAS_OBJECTDIMEN VALUES ('TGOD1', 'TGT1'), ('TGOD2', 'TGT2');"
            + " INSERT INTO T_BAS_TARGETUSEOBJ VALUES ('TGU1', 'TGOD1', 1, 'TGD1', 'TGOBJ', 'FSaleOrgId'), ('TGU2', 'TGOD2', 1, 'TGD2', 'TGOBJ', 'FOrgId');"
            + " INSERT INTO T_BAS_TARGETOUTDIMEN VALUES ('TGE1', 'TGT1', 'TGD1');"
            + " INSERT INTO T_BAS_TARGETOUTDIMEN_L VALUES ('TGEL1', 'TGE1', " + ctx.UserLocale.LCID + ", '组织维度');"
            + " INSERT INTO T_BAS_TARGETVALUE VALUES ('TGV1', 'TGT1', 'TGD1', 'TGOBJ', '100001', '1', '12345.67', NOW()),"
            + " ('TGV2', 'TGT1', 'TGD1', 'TGOBJ', '100002', '1', '8', NOW()), ('TGV3', 'TGT2', 'TGD2', 'TGOBJ', '100001', '1', '0.5', NOW())");
    }

    [Fact]
    public void IndicatorsOfAnObjectAndTheirValuesAreRead()
    {
        var list = (List<TargetUseObjectModel>)Program.Call("ITargetService", "GetTargetUseObjectList", JArray.Parse("['TGOBJ']"));
        Assert.Equal(2, list.Count);
        TargetUseObjectModel first = list.Find(o => o.TargetId == "TGT1");
        Assert.Equal("销售额", first.TargetName);
        Assert.Equal("组织维度", first.DimenName);
        var value = (TargetValue)Program.Call("ITargetService", "GetTargetValue", JArray.Parse("[{TargetId:'TGT1',DimenId:'TGD1',TargetUseObjectId:'TGOBJ'},'100001']"));
        Assert.Equal("12345.67", value.FValue);
        Assert.Empty((List<TargetUseObjectModel>)Program.Call("ITargetService", "GetTargetUseObjectList", JArray.Parse("['TGNONE']")));
    }

    [Fact]
    public void ClearingAnIndicatorKeepsTheValuesOfOthers()
    {
        Program.Call("ITargetService", "DeleteTargetValue", JArray.Parse("['TGT1']"));
        Assert.Equal("TGV3", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FID, ',') FROM T_BAS_TARGETVALUE WHERE FID LIKE 'TG%'", ""));
    }

    [Fact]
    public void AManualRunOfAnIndicatorWithoutScheduleFails()
    {
        var result = (ResultInfo)Program.Call("ITargetService", "ManualRun", JArray.Parse("['TGT2']"));
        Assert.False(result.Successful);
        Assert.Equal("指标计算执行失败，计划任务不存在", result.Message);
    }
}

using System;
using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Core.Target;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.Target;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Target;
using Kingdee.BOS.Core.Target.Enums;
using Kingdee.BOS.Orm;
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
    public void NewValuesWhoseSaveIsRefusedLeaveTheStoredValuesOfTheIndicator()
    {
        // The save stops at its licence check; the values it was to replace stay.
        Assert.Throws<KDException>(() => new TargetValueSaveService(ctx).Save(new List<TargetValue> { new TargetValue { FTargetId = "TGT1", FTargetDimen = "TGD1",
            FBelongObject = "TGOBJ", FTargetDimenValue = "100003", FValue = "77", FCreateTime = DateTime.Now } }));
        Assert.Equal("TGV1,TGV2", DBUtils.ExecuteScalar<string>(ctx, "SELECT STRING_AGG(FID, ',' ORDER BY FID) FROM T_BAS_TARGETVALUE WHERE FID LIKE 'TG%' AND FTARGETID = 'TGT1'", ""));
    }

    [Fact]
    public void AManualRunOfAnIndicatorWithoutScheduleFails()
    {
        var result = (ResultInfo)Program.Call("ITargetService", "ManualRun", JArray.Parse("['TGT2']"));
        Assert.False(result.Successful);
        Assert.Equal("指标计算执行失败，计划任务不存在", result.Message);
    }

    // What ISaveService.Save runs after its licence check, on a form without a save operation of its own.
    private void Save(string formId, List<Kingdee.BOS.Orm.DataEntity.DynamicObject> dataEntities)
    {
        BusinessInfo info = ((FormMetadata)new MetaDataService().Load(ctx, formId)).BusinessInfo;
        info.GetForm().FormOperations.Add(new FormOperation { Operation = "Save", OperationId = FormOperation.Operation_Save });
        var save = new Kingdee.BOS.App.Core.Save(ctx);
        save.Initialize(info, "Save", OperateOption.Create());
        Assert.True(Licence.Behind(save, dataEntities.ToArray()).IsSuccess);
    }

    [Fact]
    public void AManualRunIsRecordedAndCalculatedValuesAreStoredBehindTheLicenceCheckOfTheirSave()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_TARGETCALCYCLE WHERE FID = 'TGC1'; INSERT INTO T_BAS_TARGETCALCYCLE (FID, FUNIT, FEXECUTEINTERVAL) VALUES ('TGC1', '1', 1);"
            + " UPDATE T_BAS_TARGETSETTING SET FTARGETCALCYCLEID = 'TGC1', FTARGETCALMETHOR = '1' WHERE FID = 'TGT1';"
            + " DELETE FROM T_BAS_TARGETEXECUTERESULT_L WHERE FID IN (SELECT FID FROM T_BAS_TARGETEXECUTERESULT WHERE FTARGETID = 'TGT1'); DELETE FROM T_BAS_TARGETEXECUTERESULT WHERE FTARGETID = 'TGT1'; DELETE FROM T_BAS_TARGETVALUE WHERE FTARGETID = 'TGT1' AND FTARGETDIMENVALUE = '100003'");
        // The run (its plug-in absent, nothing is calculated) succeeds; saving its record stops at the licence check, which only logs.
        var result = (ResultInfo)Program.Call("ITargetService", "ManualRun", JArray.Parse("['TGT1']"));
        Assert.Equal("指标执行计算成功！", result.Message);

        Save("BAS_TargetExecuteResult", new TargetExcutionSaveService(ctx).CreateTargetExecutionDyObj(new TargetExecuteResult { TargetId = "TGT1", TargetNumber = "IND001",
            TargetName = new LocaleValue("销售额", ctx.UserLocale.LCID), ExecuteType = TargetEnums.ExecuteType.Driver, ExecuteInfo = result.Message, ExecuteStartTime = DateTime.Now, ExecuteEndTime = DateTime.Now }));
        Assert.Equal("IND001 销售额 指标执行计算成功！", DBUtils.ExecuteScalar<string>(ctx, "SELECT r.FTARGETNUMBER || ' ' || l.FTARGETNAME || ' ' || r.FEXECUTEINFO"
            + " FROM T_BAS_TARGETEXECUTERESULT r JOIN T_BAS_TARGETEXECUTERESULT_L l ON l.FID = r.FID WHERE r.FTARGETID = 'TGT1'", ""));

        Save("BAS_TargetValue", new TargetValueSaveService(ctx).CreateTargetValueDyObj(new List<TargetValue> { new TargetValue { FTargetId = "TGT1", FTargetDimen = "TGD1",
            FBelongObject = "TGOBJ", FTargetDimenValue = "100003", FTargetValueType = TargetEnums.TargetValueType.Record, FValue = "77", FCreateTime = DateTime.Now } }));
        var value = (TargetValue)Program.Call("ITargetService", "GetTargetValue", JArray.Parse("[{TargetId:'TGT1',DimenId:'TGD1',TargetUseObjectId:'TGOBJ'},'100003']"));
        Assert.Equal("77", value.FValue);
        Assert.Equal(TargetEnums.TargetValueType.Record, value.FTargetValueType);
    }
}

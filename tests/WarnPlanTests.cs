using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity.Warn.WarnObject;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.JSON;
using Newtonsoft.Json.Linq;
using Xunit;

// Alert plans (IWarnService, WarnScheduleService, IWarnObjectService): the precise scheduler, messages, their settings and the licence check.
public class WarnPlanTests
{
    private readonly Context ctx = Program.Start();

    public WarnPlanTests()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SCHEDULEINFO WHERE FSCHEDULEID = '10007'; DELETE FROM T_BAS_SCHEDULETYPE WHERE FSCHEDULETYPEID = '10007';"
            + " INSERT INTO T_BAS_SCHEDULETYPE (FSCHEDULETYPEID, FSCHEDULECLASS) VALUES ('10007', 'Kingdee.BOS.App.Core.WarnService,Kingdee.BOS.App.Core');"
            + " INSERT INTO T_BAS_SCHEDULEINFO (FSCHEDULEID, FSCHEDULETYPEID, FEXECUTEINTERVAL, FEXECUTEINTERVALUNIT, FEXECUTETIME, FBEGINTIME, FENDTIME, FSTATUS, FISAUTOEXECUTE, FCRON, FNOTES)"
            + " VALUES ('10007', '10007', 1, '1', LOCALTIMESTAMP, TIMESTAMP '2020-01-01', TIMESTAMP '2099-01-01', '0', '1', '', '');"
            + " DELETE FROM T_BAS_WARNSOLUTION WHERE FID LIKE 'tw-%'; DELETE FROM T_BAS_WARNSOLUTION_L WHERE FID LIKE 'tw-%';"
            + " DELETE FROM T_BAS_WARNCYCLE WHERE FWARNCYCLEID = 'tw-c1'; DELETE FROM T_BAS_WARNCYCLEDAILYENTRY WHERE FWARNCYCLEID = 'tw-c1';"
            + " INSERT INTO T_BAS_WARNCYCLE VALUES ('tw-c1', 1, TIMESTAMP '2020-01-01', TIMESTAMP '2099-01-01', TIMESTAMP '2026-01-01 08:00');"
            + " INSERT INTO T_BAS_WARNCYCLEDAILYENTRY (FENTRYID, FWARNCYCLEID, FREPEATINTERVAL, FISEXECUTEONETIME) VALUES ('tw-d1', 'tw-c1', 1, '1');"
            + " INSERT INTO T_BAS_WARNSOLUTION (FID, FBILLNO, FRUN, FSTATUS, FWARNLEVEL, FWARNCYCLEID, FWCPKID, FWARNMSGID, FWARNOBJECT, FEXECUTETIME) VALUES"
            + " ('tw-p1', 'TWP1', '1', 0, '1', 'tw-c1', 'tw-d1', 'tw-m1', 'TW_Object', LOCALTIMESTAMP - interval '1 hour'),"
            + " ('tw-p2', 'TWP2', '0', 0, '1', 'tw-c1', 'tw-d1', 'tw-m2', 'TW_Object', LOCALTIMESTAMP - interval '1 hour');"
            + " INSERT INTO T_BAS_WARNSOLUTION_L VALUES ('tw-l1', 'tw-p1', 2052, '逾期订单')");
    }

    private Tuple<int, DateTime> Plan(string id)
    {
        var r = DBUtils.ExecuteDynamicObject(ctx, "SELECT FSTATUS, FEXECUTETIME FROM T_BAS_WARNSOLUTION WHERE FID = '" + id + "'")[0];
        return Tuple.Create(Convert.ToInt32(r[0]), Convert.ToDateTime(r[1]));
    }

    [Fact]
    public void ThePreciseSchedulerRunsARunningPlanAndSetsItsNextTime()
    {
        var listed = (IList<Schedule>)Program.Call("WarnScheduleService", "GetAllScheduleList", new JArray());
        WarnSchedule plan = listed.OfType<WarnSchedule>().Single(s => s.WarnId == "tw-p1");
        Assert.Equal("10007_tw-p1", plan.ScheduleId);
        Assert.Equal("逾期订单", plan.WarnName);
        Assert.DoesNotContain(listed.OfType<WarnSchedule>(), s => s.WarnId == "tw-p2");

        Program.Call("WarnScheduleService", "RunSchedule", new JArray(new JObject { ["ScheduleId"] = "10007_tw-p1" }));
        var row = Plan("tw-p1");
        Assert.Equal(0, row.Item1);
        // Run once a day (FISEXECUTEONETIME 1): the next run is the next day at the cycle time.
        Assert.Equal(DateTime.Today.AddDays(1).AddHours(8), row.Item2);
    }

    [Fact]
    public void APlanClaimedElsewhereIsSkippedUntilTheSchedulerStartsAgain()
    {
        DBUtils.Execute(ctx, "UPDATE T_BAS_WARNSOLUTION SET FSTATUS = 2 WHERE FID = 'tw-p1'");
        var before = Plan("tw-p1");
        var listed = (IList<Schedule>)Program.Call("WarnScheduleService", "GetAllScheduleList", new JArray());
        Assert.DoesNotContain(listed.OfType<WarnSchedule>(), s => s.WarnId == "tw-p1");
        var plan = new WarnSchedule { WarnId = "tw-p1", ScheduleId = "10007_tw-p1", ScheduleClass = "Kingdee.BOS.App.Core.WarnService,Kingdee.BOS.App.Core", Context = ctx };
        new Kingdee.BOS.App.Core.Warn.WarnScheduleService().RunSchedule(ctx, plan);
        Assert.Equal(before, Plan("tw-p1"));

        Program.Call("WarnScheduleService", "Initialize", new JArray());
        Assert.Equal(0, Plan("tw-p1").Item1);
    }

    [Fact]
    public void AMessagesMobileStyleShowsThePlanNameAndTheSelectedVariables()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNMESSAGESET WHERE FID = 'tw-m1'; DELETE FROM T_BAS_WARNMERGEMESSAGE WHERE FMESSAGEID = 'tw-g1';"
            + " INSERT INTO T_BAS_WARNMESSAGESET (FID, FMOBILEVARSTYLES) VALUES ('tw-m1', '{\"templatekey\":\"T1\",\"maincolor\":\"#FF336699\",\"variableitems\":"
            + "[{\"id\":\"FAmount\",\"forecolor\":\"red\",\"header\":\"金额\",\"index\":\"1\",\"isselected\":true},{\"id\":\"FNo\",\"isselected\":false}]}');"
            + " INSERT INTO T_BAS_WARNMERGEMESSAGE (FMESSAGEID, FWARNID, FRECEIVERID, FCREATETIME, FWARNLEVEL, FSTATUS) VALUES ('tw-g1', 'tw-p1', 1, TIMESTAMP '2026-12-01 09:00', '1', '0')");
        var style = (JSONObject)Program.Call("IWarnService", "GetMobileVariableSetting", new JArray("tw-g1"));
        Assert.Equal("逾期订单", style["Title"]);
        Assert.Equal("2026-12-01 09:00", style["CreateTimeString"]);
        Assert.Equal("#336699", style["MainColor"]);
        var items = (JSONArray)style["VariableItems"];
        Assert.Equal("{FAmount}", ((JObject)Assert.Single(items))["Key"].ToString());
        Assert.Null(Program.Call("IWarnService", "GetMobileVariableSetting", new JArray("tw-none")));
    }

    [Fact]
    public void OnlyMessageSettingsThatNoPlanUsesAreDeleted()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNMESSAGESET WHERE FID LIKE 'tw-%'; INSERT INTO T_BAS_WARNMESSAGESET (FID) VALUES ('tw-m1'), ('tw-orphan')");
        Program.Call("IWarnService", "DeleteWarnSet", new JArray { new JArray() });
        Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_WARNMESSAGESET WHERE FID LIKE 'tw-%'", -1));
        Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_WARNMESSAGESET WHERE FID = 'tw-m1'", -1));
    }

    // An alert message plug-in of the test warn object: it handles the messages it is given.
    public class TwMessagePlugIn : Kingdee.BOS.Core.Warn.PlugIn.AbstractWarnMessagePlugIn
    {
        public override void ProcessWarnMessage(Kingdee.BOS.Core.Warn.PlugIn.Args.ProcessWarnMessageEventArgs e)
        {
            e.IsProcessByPlugin = true;
        }
    }

    // A warn object (test data) whose data source is the plan form itself, with the message plug-in or none.
    private void WarnObject(string id, bool withPlugIn)
    {
        string plugIn = withPlugIn ? "<WarnMsgPlugins><PlugIn><ClassName>" + typeof(TwMessagePlugIn).AssemblyQualifiedName + "</ClassName></PlugIn></WarnMsgPlugins>" : "";
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = '" + id + "'; INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('" + id + "', 1300, 'BOS', '1', '1',"
            + " '<FormMetadata><Id>" + id + "</Id><ModelTypeId>1300</ModelTypeId><BusinessInfo><Elements><WarnForm><Id>" + id + "</Id><Key>" + id + "</Key><ElementType>1300</ElementType>"
            + "<DataSourceId>BAS_WarnSolution</DataSourceId>" + plugIn + "</WarnForm></Elements></BusinessInfo></FormMetadata>')");
    }

    [Fact]
    public void MessagesAreProcessedOnlyWhenAPlugInHandlesThemAndNotTwice()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNINSIDEMESSAGE WHERE FID LIKE 'tw-%';"
            + " INSERT INTO T_BAS_WARNINSIDEMESSAGE (FID, FMESSAGEID, FKEYVALUE, FPROCESSSTATUS) VALUES ('tw-i1', 'tw-g1', '{}', '0'), ('tw-i2', 'tw-g1', '{}', '1')");
        WarnObject("TW_Plain", false);
        WarnObject("TW_Handled", true);
        var service = new Kingdee.BOS.App.Core.WarnService();
        string msg;
        Assert.False(service.ProcessWarnMessage(ctx, "tw-i2", "TW_Handled", out msg));
        Assert.Equal("所选监控消息记录都已被处理，您无需再处理", msg);
        Assert.False(service.ProcessWarnMessage(ctx, "tw-i1,tw-i2", "TW_Plain", out msg));
        Assert.Equal("监控消息无需处理！", msg);
        Assert.True(service.ProcessWarnMessage(ctx, "tw-i1,tw-i2", "TW_Handled", out msg));
        Assert.Equal("1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FPROCESSSTATUS FROM T_BAS_WARNINSIDEMESSAGE WHERE FID = 'tw-i1'", ""));
    }

    [Fact]
    public void SelectedMessagesAreMarkedProcessedByTheUser()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNINSIDEMESSAGE WHERE FID LIKE 'tw-%';"
            + " INSERT INTO T_BAS_WARNINSIDEMESSAGE (FID, FMESSAGEID, FPROCESSSTATUS) VALUES ('tw-i1', 'tw-g1', '0'), ('tw-i2', 'tw-g1', '0')");
        Program.Call("IWarnService", "UpdateProcessStatus", new JArray { new JArray("tw-i1") });
        Assert.Equal("1:" + ctx.UserId + ",0:0", string.Join(",", DBUtils.ExecuteDynamicObject(ctx,
            "SELECT FPROCESSSTATUS, FPROCESSPERSONID FROM T_BAS_WARNINSIDEMESSAGE WHERE FID LIKE 'tw-%' ORDER BY FID").Select(r => r[0] + ":" + r[1])));
    }

    [Fact]
    public void HistoryOlderThanTheKeptMonthsIsClearedAtTheClearTimeOnly()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_USERPARAMETER WHERE FPARAMETEROBJID IN ('WarnClearRuleSettingKey', 'WarnClearRuleTaskKey');"
            + " DELETE FROM T_BAS_WARNEXECUTERESULT WHERE FEXECUTERESULTID LIKE 'tw-%'; DELETE FROM T_BAS_WARNEXECUTEDETAIL WHERE FDETAILID LIKE 'tw-%';"
            + " INSERT INTO T_BAS_WARNEXECUTERESULT (FEXECUTERESULTID, FWARNID, FEXECUTESTARTTIME) VALUES ('tw-old', 'tw-p1', now() - interval '5 months'), ('tw-new', 'tw-p1', now() - interval '1 month');"
            + " INSERT INTO T_BAS_WARNEXECUTEDETAIL (FDETAILID, FEXECUTERESULTID) VALUES ('tw-dold', 'tw-old'), ('tw-dnew', 'tw-new')");
        var service = new Kingdee.BOS.App.Core.UserParameterService();
        service.Save(ctx, "WarnClearRuleSettingKey", -1, new WarnClearRuleSetting { IsEnabled = false, LastMonth = 3, ClearTime = DateTime.Now.AddMinutes(-10) }.ToJsonString(), "", false);
        Program.Call("IWarnService", "ExecuteDataClearTask", new JArray());
        Assert.Equal("tw-dnew,tw-dold", Kept());

        service.Save(ctx, "WarnClearRuleSettingKey", -1, new WarnClearRuleSetting { IsEnabled = true, LastMonth = 3, ClearTime = DateTime.Now.AddMinutes(-10) }.ToJsonString(), "", false);
        // While another run holds the lock nothing is cleared and that run keeps its lock.
        service.Save(ctx, "WarnClearRuleTaskKey", -1, new WarnClearRuleTaskInfo { TaskId = "other", TaskState = 1, LockTime = DateTime.Now }.ToJsonString(), "", false);
        Program.Call("IWarnService", "ExecuteDataClearTask", new JArray());
        Assert.Equal("tw-dnew,tw-dold", Kept());
        Assert.Equal("other", WarnClearRuleTaskInfo.Deserialize(service.Load(ctx, "WarnClearRuleTaskKey", -1, "")).TaskId);
        service.Save(ctx, "WarnClearRuleTaskKey", -1, new WarnClearRuleTaskInfo().ToJsonString(), "", false);
        Program.Call("IWarnService", "ExecuteDataClearTask", new JArray());
        Assert.Equal("tw-dnew", Kept());
        var setting = WarnClearRuleSetting.Deserialize(service.Load(ctx, "WarnClearRuleSettingKey", -1, ""));
        Assert.Equal(DateTime.Now.Date.AddDays(1), setting.NextTime.Date);
    }

    private string Kept()
    {
        return string.Join(",", DBUtils.ExecuteDynamicObject(ctx, "SELECT FDETAILID FROM T_BAS_WARNEXECUTEDETAIL WHERE FDETAILID LIKE 'tw-%' ORDER BY 1").Select(r => r[0]));
    }

    [Fact]
    public void TheAlertLicenceCheckRefuses()
    {
        var refused = Assert.Throws<TargetInvocationException>(() => Program.Call("IWarnService", "WarnLicControl", new JArray(2)));
        Assert.IsAssignableFrom<KDException>(refused.InnerException);
    }

    [Fact]
    public void WarnObjectPluginsAreListedByNumericIdWithTheirDescription()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNOBJPLUGIN WHERE FID = 99001; DELETE FROM T_BAS_WARNOBJPLUGIN_L WHERE FID = 99001;"
            + " INSERT INTO T_BAS_WARNOBJPLUGIN VALUES (99001, 1, '1', 'Tw.Plugin,Tw', 'msg', 'TW_Object');"
            + " INSERT INTO T_BAS_WARNOBJPLUGIN_L (FID, FLOCALEID, FDESCRIPTION) VALUES (99001, 2052, '示例插件')");
        var plugins = (List<WarnObjRegPluginModel>)Program.Call("IWarnObjectService", "GetWarnObjRegPluginList", new JArray("99001,'99002'"));
        WarnObjRegPluginModel plugin = Assert.Single(plugins);
        Assert.Equal("Tw.Plugin,Tw", plugin.PluginName);
        Assert.Equal("示例插件", plugin.Description);
        Assert.Empty((List<WarnObjRegPluginModel>)Program.Call("IWarnObjectService", "GetWarnObjRegPluginList", new JArray("abc")));
    }

    [Fact]
    public void APlansSolutionInfoNamesItsDataSourceAndItsDisplaySettingsForm()
    {
        WarnObject("TW_Object", false);
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNDISPLAYMAIN WHERE FWARNID = 'tw-p1'; INSERT INTO T_BAS_WARNDISPLAYMAIN (FID, FWARNID) VALUES (99101, 'tw-p1')");
        var info = (Kingdee.BOS.Core.Warn.Message.WarnSolutionInfo)Program.Call("IWarnService", "GetWarnSolutionInfo", new JArray("tw-p1"));
        Assert.Equal("TW_Object|99101|BAS_WarnSolution", info.WarnObject + "|" + info.WarnDetailShowSetId + "|" + info.DataSourceFormMetadata.Id);
        Assert.Equal("T_BAS_WARNDISPLAYENTRY", info.WarnDetailShowSetMetadata.BusinessInfo.GetEntity("FEntity").TableName);
    }
}

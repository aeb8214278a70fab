using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.App.Core.Warn.LightApp;
using Kingdee.BOS.Core.Warn.LlightApp;
using Newtonsoft.Json.Linq;
using Xunit;

// The light-app alert settings: chart row (IWarnAppSettingDetialService), fields (IWarnAppSettingFieldService) and detail styles (IWarnAppSetDetialStyleService).
public class WarnLightAppTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void ChartSettingIsInsertedOnceThenUpdatedInPlace()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNAPPSETTINGDETIAL WHERE FLAPPSETID = 5501");
        var first = new JObject { ["LappsetId"] = 5501, ["GroupField"] = "FDeptId", ["SumFiled"] = "FAmount", ["Color"] = "red", ["CreateTime"] = "2026-01-02T03:04:05" };
        Assert.Equal(1, Program.Call("IWarnAppSettingDetialService", "AddGetWarnAppSettingDetial", new JArray(first)));
        var second = new JObject { ["LappsetId"] = 5501, ["GroupField"] = "FOrgId", ["SumFiled"] = "FQty", ["Color"] = "blue", ["CreateTime"] = "2026-02-02T00:00:00" };
        Assert.Equal(1, Program.Call("IWarnAppSettingDetialService", "AddGetWarnAppSettingDetial", new JArray(second)));

        DataTable rows = DBUtils.ExecuteDataSet(ctx, "SELECT FDETIALID, FGROUPFIELD, FSUMFIELD, FCOLOR FROM T_BAS_WARNAPPSETTINGDETIAL WHERE FLAPPSETID = 5501").Tables[0];
        DataRow row = Assert.Single(rows.Rows.Cast<DataRow>());
        Assert.True(System.Convert.ToInt32(row["FDETIALID"]) > 0);
        Assert.Equal("FOrgId", row["FGROUPFIELD"]);
        Assert.Equal("FQty", row["FSUMFIELD"]);
        Assert.Equal("blue", row["FCOLOR"]);
    }

    [Fact]
    public void StyleListReplacesTheSettingsStylesWhileTheJsonFormAppends()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WRAPPSETDETIALSTYLE WHERE FLAPPSETID IN (5502, 5503)");
        var old = new JArray(new JObject { ["id"] = "FOld", ["index"] = 1, ["fieldtype"] = 0, ["forecolor"] = "#000", ["variabletype"] = "v" });
        Program.Call("IWarnAppSetDetialStyleService", "AddGetWarnAppSettingDetialStyle", new JArray(old, 5502));
        var items = new JArray(
            new JObject { ["id"] = "FBillNo", ["index"] = 1, ["fieldtype"] = 2, ["forecolor"] = "#f00", ["variabletype"] = "field" },
            new JObject { ["id"] = "FDate", ["index"] = 2, ["fieldtype"] = 3, ["forecolor"] = "#0f0", ["variabletype"] = "field" });
        Program.Call("IWarnAppSetDetialStyleService", "AddGetWarnAppSettingDetialStyle", new JArray(items, 5502));
        Assert.Equal("{FBillNo},{FDate}", Fields(5502));

        string json = new JObject { ["variableitems"] = old }.ToString();
        Program.Call("IWarnAppSetDetialStyleService", "AddGetWarnAppSettingDetialStyle", new JArray(json, 5503));
        Program.Call("IWarnAppSetDetialStyleService", "AddGetWarnAppSettingDetialStyle", new JArray(json, 5503));
        Assert.Equal("{FOld},{FOld}", Fields(5503));
        Assert.Equal(3, DBUtils.ExecuteScalar<int>(ctx, "SELECT FFIELDTYPE FROM T_BAS_WRAPPSETDETIALSTYLE WHERE FLAPPSETID = 5502 AND FFIELD = '{FDate}'", 0));
    }

    [Fact]
    public void FieldListReplacesTheSettingsFieldsAndTheirNames()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNAPPSETTINGFIELD_L WHERE FID IN (SELECT FID FROM T_BAS_WARNAPPSETTINGFIELD WHERE FLAPPSETID = 5504);"
            + " DELETE FROM T_BAS_WARNAPPSETTINGFIELD WHERE FLAPPSETID = 5504");
        var service = (WarnAppSettingFieldService)Program.GetService("WarnAppSettingFieldService", ctx);
        int lcid = ctx.UserLocale.LCID;
        service.AddGetWarnAppSettingFiledList(ctx, new List<WarnAppSettingField> { new WarnAppSettingField { LappsetId = 5504, Field = "FOld", Name = new LocaleValue("旧", lcid) } });
        service.AddGetWarnAppSettingFiledList(ctx, new List<WarnAppSettingField> {
            new WarnAppSettingField { LappsetId = 5504, Field = "FBillNo", key = "k1", Butype = 1, Apptype = 2, Name = new LocaleValue("单据编号", lcid) },
            new WarnAppSettingField { LappsetId = 5504, Field = "FDate", key = "k2", Name = new LocaleValue("日期", lcid) } });

        DataTable rows = DBUtils.ExecuteDataSet(ctx, "SELECT F.FFIELD, L.FNAME, L.FLOCALEID FROM T_BAS_WARNAPPSETTINGFIELD F"
            + " LEFT JOIN T_BAS_WARNAPPSETTINGFIELD_L L ON L.FID = F.FID WHERE F.FLAPPSETID = 5504 ORDER BY F.FFIELD").Tables[0];
        Assert.Equal(new[] { "FBillNo:单据编号", "FDate:日期" }, rows.Rows.Cast<DataRow>().Select(r => r["FFIELD"] + ":" + r["FNAME"]));
        Assert.Equal(lcid, System.Convert.ToInt32(rows.Rows[0]["FLOCALEID"]));
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_WARNAPPSETTINGFIELD_L WHERE FNAME = '旧'", -1));
    }

    // A plan's light-app setting (7701), one summary for the user with one group and one message.
    private void SeedInbox()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNAPPSETTING WHERE FID = 7701; DELETE FROM T_BAS_WARNAPPSETTING_L WHERE FID = 7701;"
            + " DELETE FROM T_BAS_WARNSOLUTION WHERE FID = 'tl-p1'; DELETE FROM T_BAS_WARNAPPUSERSETSTATUS WHERE FLAPPSETID = 7701;"
            + " DELETE FROM T_BAS_WARNLIGHTAPPSUMMARY WHERE FLAPPSETID = 7701; DELETE FROM T_BAS_WARNUSERSUMMARY WHERE FLAPPSETID = 7701;"
            + " DELETE FROM T_BAS_WARNAPPMSGSUMMARY WHERE FLAPPSETID = 7701; DELETE FROM T_BAS_WARNLIGHTAPPMSG WHERE FLAPPSETID = 7701;"
            + " DELETE FROM T_BAS_WARNLIGHTAPPMSGGROUP WHERE FID = 77601; DELETE FROM T_BAS_WARNUSERMESSAGE WHERE FID = 77801;"
            + " DELETE FROM T_BAS_WARNAPPSETTINGFIELD WHERE FLAPPSETID = 7701; DELETE FROM T_BAS_WARNAPPSETTINGFIELD_L WHERE FID = 77401; DELETE FROM T_BAS_WRAPPSETDETIALSTYLE WHERE FLAPPSETID = 7701;"
            + " INSERT INTO T_BAS_WARNSOLUTION (FID, FWARNLEVEL, FWARNOBJECT) VALUES ('tl-p1', '3', 'TW_Object');"
            + " INSERT INTO T_BAS_WARNAPPSETTING VALUES (7701, 'tl-p1', now(), now());"
            + " INSERT INTO T_BAS_WARNAPPSETTING_L VALUES (7711, 7701, " + ctx.UserLocale.LCID + ", '逾期订单', '');"
            + " INSERT INTO T_BAS_WARNLIGHTAPPSUMMARY VALUES (77001, 'tl-p1', 7701, 1, TIMESTAMP '2026-12-01 09:00', '{}', '2 张订单逾期\n请处理');"
            + " INSERT INTO T_BAS_WARNUSERSUMMARY VALUES (77101, " + ctx.UserId + ", 77001, 7701, 0);"
            + " INSERT INTO T_BAS_WARNAPPMSGSUMMARY VALUES (77201, 77001, 7701, 'D1', '销售部', '300', 'BD_Department', 'FDeptId', '金额');"
            + " INSERT INTO T_BAS_WARNLIGHTAPPMSG VALUES (77301, 77001, 7701, '{}');"
            + " INSERT INTO T_BAS_WARNLIGHTAPPMSGGROUP VALUES (77601, 77201, 77001, 77301);"
            + " INSERT INTO T_BAS_WARNUSERMESSAGE VALUES (77801, " + ctx.UserId + ", 77301, 'tl-none', TIMESTAMP '2026-12-01 09:00')");
    }

    [Fact]
    public void APlansSettingHeadIsReusedAndReadWithItsTitle()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNAPPSETTING_L WHERE FID IN (SELECT FID FROM T_BAS_WARNAPPSETTING WHERE FWARNSOLUTIONID = 'tl-p2');"
            + " DELETE FROM T_BAS_WARNAPPSETTING WHERE FWARNSOLUTIONID = 'tl-p2'");
        var head = (WarnAppSetting)Program.Call("IWarnAppSettingService", "AddGetWarnAppSetting", new JArray(new JObject { ["WarnSolutionId"] = "tl-p2" }));
        var again = (WarnAppSetting)Program.Call("IWarnAppSettingService", "AddGetWarnAppSetting", new JArray(new JObject { ["WarnSolutionId"] = "tl-p2" }));
        Assert.Equal(head.Id, again.Id);
        Assert.Equal(head.Id, Program.Call("IWarnAppSettingService", "GetLightAppFidBySoluctionId", new JArray("tl-p2")));
        Program.Call("IWarnAppSettingService", "AddGetWarnAppTitle", new JArray("逾期订单", head.Id));
        var setting = (WarnLightAppSetting)Program.Call("IWarnAppSettingService", "GetWarnLightAppSettingBySoluctionId", new JArray("tl-p2"));
        Assert.Equal("逾期订单", setting.Title);
        // A new title replaces the 2052 one; the setting's title in another language stays.
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNAPPSETTING_L WHERE FPKID = 7712; INSERT INTO T_BAS_WARNAPPSETTING_L (FPKID, FID, FLOCALEID, FTITLE) VALUES (7712, " + head.Id + ", 1033, 'Overdue')");
        Program.Call("IWarnAppSettingService", "AddGetWarnAppTitle", new JArray("超期订单", head.Id));
        Assert.Equal("1033:Overdue,2052:超期订单", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FLOCALEID || ':' || FTITLE, ',' ORDER BY FLOCALEID) FROM T_BAS_WARNAPPSETTING_L WHERE FID = " + head.Id, null));
        Assert.Equal(0, Program.Call("IWarnAppSettingService", "GetLightAppFidBySoluctionId", new JArray("tl-none")));

        Assert.True(((ResultInfo)Program.Call("IWarnAppSettingService", "DeleteWarnAppSettingByWarnId", new JArray("tl-p2"))).Successful);
        Assert.False(((ResultInfo)Program.Call("IWarnAppSettingService", "DeleteWarnAppSettingByWarnId", new JArray("tl-p2"))).Successful);
    }

    [Fact]
    public void TheInboxShowsUnhiddenSummariesInTheirLevelColourAndTheirGroups()
    {
        SeedInbox();
        SummaryMessage summary = Assert.Single((SummaryMessageCollection)Program.Call("IWarnLightAppService", "GetUserSummaryMessage", new JArray(ctx.UserId)), m => m.SettingAppId == 7701);
        Assert.Equal("逾期订单", summary.Title);
        Assert.Equal("2 张订单逾期<br/>请处理", summary.Content);
        Assert.Equal("rgb(255,0,0)", summary.FontColor);
        var message = (WarnAppMessage)Program.Call("IWarnLightAppService", "GetUserWarnAppGroupMessage", new JArray(77101));
        Assert.Equal("销售部", Assert.Single(message.MessageGroup).GroupDisplay);
        // A message stored with a blank result still gets a cell, left empty, for each display field.
        DBUtils.Execute(ctx, "UPDATE T_BAS_WARNLIGHTAPPMSG SET FRESULTKEYVALUE = '' WHERE FMSGID = 77301;"
            + " INSERT INTO T_BAS_WARNAPPSETTINGFIELD (FID, FLAPPSETID, FFIELD) VALUES (77401, 7701, 'FBILLNO'); INSERT INTO T_BAS_WARNAPPSETTINGFIELD_L VALUES (77411, 77401, " + ctx.UserLocale.LCID + ", '单号');"
            + " INSERT INTO T_BAS_WRAPPSETDETIALSTYLE (FDETIALENTRYID, FLAPPSETID, FFIELD, FNUMBERDISPLAY, FFIELDTYPE) VALUES (77421, 7701, 'FBILLNO', 0, 0)");
        message = (WarnAppMessage)Program.Call("IWarnLightAppService", "GetUserWarnAppGroupMessage", new JArray(77101));
        MessageValue cell = Assert.Single(Assert.Single(Assert.Single(message.MessageGroup).MessageDetialCollection).Head);
        Assert.Equal("单号:", cell.Name + ":" + cell.Value);

        Assert.True(((ResultInfo)Program.Call("IWarnLightAppService", "SetUserSummaryMessageRead", new JArray(77101))).Successful);
        Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT FEDITSTATUS FROM T_BAS_WARNUSERSUMMARY WHERE FENTRYID = 77101", -1));
        Program.Call("IWarnLightAppService", "SetUserDisplayMsgSetting", new JArray(ctx.UserId, 7701, false));
        Program.Call("IWarnLightAppService", "SetUserDisplayMsgSetting", new JArray(ctx.UserId, 7701, false));
        Assert.Equal(1, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_WARNAPPUSERSETSTATUS WHERE FLAPPSETID = 7701", -1));
        Assert.DoesNotContain(((SummaryMessageCollection)Program.Call("IWarnLightAppService", "GetUserSummaryMessage", new JArray(ctx.UserId))), m => m.SettingAppId == 7701);
        var switches = (UserDisplayMsgSettingCollection)Program.Call("IWarnLightAppService", "GetUserDisplayMsgSettingCollection", new JArray(ctx.UserId));
        Assert.False(switches.Single(x => x.AppSettingId == 7701).IsEnable);
    }

    [Fact]
    public void MessagesThatDoNotResolveAreNeitherProcessedNorReminded()
    {
        SeedInbox();
        var process = (ResultInfo)Program.Call("IWarnLightAppService", "ProcessMessage", new JArray(77801));
        Assert.False(process.Successful);
        Assert.Equal("指定消息不存在或是消息内容不完整", process.Message);
        var remind = (ResultInfo)Program.Call("IWarnLightAppService", "SendRemindersMessasgeToOpeIds", new JArray { new JArray(77801), new JArray("ope1", "") });
        Assert.False(remind.Successful);
        Assert.Equal("用户opeid为空", remind.Message);
    }

    [Fact]
    public void ARemindNeedsTheAccountsCloudHostElseTheChatPlatformAnswers()
    {
        SeedInbox();
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNINSIDEMESSAGE WHERE FID = 'tl-i1'; DELETE FROM T_BAS_PUBLICACCOUNT WHERE FNUMBER = 'SYS_YWJK';"
            + " INSERT INTO T_BAS_WARNINSIDEMESSAGE (FID, FCONTENT) VALUES ('tl-i1', '2 张订单逾期'); UPDATE T_BAS_WARNUSERMESSAGE SET FWARNMSGID = 'tl-i1' WHERE FID = 77801;"
            + " INSERT INTO T_BAS_PUBLICACCOUNT (FID, FACCOUNTID, FACCOUNTKEY, FNUMBER) VALUES (99301, 'XT01', 'key', 'SYS_YWJK')");
        var noHost = (ResultInfo)Program.Call("IWarnLightAppService", "SendRemindersMessasge", new JArray(77801, "ope1"));
        Assert.Equal("未配置轻应用外网地址", noHost.Message);
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_PUBLICACCOUNT WHERE FNUMBER = 'SYS_YWJK'");
        var sent = (ResultInfo)Program.Call("IWarnLightAppService", "SendRemindersMessasge", new JArray(77801, "ope1"));
        Assert.False(sent.Successful);
        Assert.NotEqual("未配置轻应用外网地址", sent.Message);
    }

    [Fact]
    public void ALightAppMessageOfAPlanIsMarkedProcessedOnce()
    {
        SeedInbox();
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNINSIDEMESSAGE WHERE FID = 'tl-i2'; DELETE FROM T_META_OBJECTTYPE WHERE FID = 'TL_Object';"
            + " INSERT INTO T_BAS_WARNINSIDEMESSAGE (FID, FKEYVALUE, FPROCESSSTATUS, FTITLE, FCONTENT) VALUES ('tl-i2', '{}', '0', 'SO1', '逾期');"
            + " UPDATE T_BAS_WARNUSERMESSAGE SET FWARNMSGID = 'tl-i2' WHERE FID = 77801; UPDATE T_BAS_WARNSOLUTION SET FWARNOBJECT = 'TL_Object' WHERE FID = 'tl-p1';"
            + " INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FKERNELXML) VALUES ('TL_Object', 1300, 'BOS', '1', '1',"
            + " '<FormMetadata><Id>TL_Object</Id><ModelTypeId>1300</ModelTypeId><BusinessInfo><Elements><WarnForm><Id>TL_Object</Id><Key>TL_Object</Key><ElementType>1300</ElementType>"
            + "<DataSourceId>BAS_WarnSolution</DataSourceId></WarnForm></Elements></BusinessInfo></FormMetadata>')");
        Assert.True(((ResultInfo)Program.Call("IWarnLightAppService", "ProcessMessageList", new JArray { new JArray(77801) })).Successful);
        Assert.Equal("1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FPROCESSSTATUS FROM T_BAS_WARNINSIDEMESSAGE WHERE FID = 'tl-i2'", ""));
        var again = (ResultInfo)Program.Call("IWarnLightAppService", "ProcessMessage", new JArray(77801));
        Assert.Equal("所选监控消息记录都已被处理，您无需再处理", again.Message);
        // The plan's processor, given light-app message ids, reads their messages; ids that resolve to none are reported.
        DBUtils.Execute(ctx, "UPDATE T_BAS_WARNINSIDEMESSAGE SET FPROCESSSTATUS = '0' WHERE FID = 'tl-i2'");
        var meta = new Kingdee.BOS.App.Core.MetaDataService();
        var processor = new Kingdee.BOS.App.Core.Warn.WarnMessageProcessor(ctx, new Kingdee.BOS.Core.Warn.WarnSoultionData("tl-p1",
            (Kingdee.BOS.Core.Metadata.FormMetadata)meta.Load(ctx, "BAS_WarnSolution"), (Kingdee.BOS.Core.Metadata.FormMetadata)meta.Load(ctx, "TL_Object"), (Kingdee.BOS.Core.Metadata.FormMetadata)meta.Load(ctx, "BAS_WarnSolution")));
        Assert.True(processor.Process(new List<long> { 77801 }).Successful);
        Assert.Equal("1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FPROCESSSTATUS FROM T_BAS_WARNINSIDEMESSAGE WHERE FID = 'tl-i2'", ""));
        Assert.Equal("指定消息不存在或是消息内容不完整", processor.Process(new List<long> { 424242 }).Message);
    }

    [Fact]
    public void SummariesOfASettingAreDeletedOnlyWhenCreatedAfterTheTime()
    {
        SeedInbox();
        Assert.Equal(new List<long> { 77001 }, Program.Call("IWarnLightAppService", "GetWarnSummaryIdsByLAppSettingId", new JArray(7701)));
        Assert.False((bool)Program.Call("IWarnLightAppService", "DeleteWarnSummaryBySettingId", new JArray(7701, "2026-12-05T00:00:00")));
        Assert.True((bool)Program.Call("IWarnLightAppService", "DeleteWarnSummaryBySettingId", new JArray(7701, "2026-11-30T00:00:00")));
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_WARNUSERSUMMARY WHERE FLAPPSETID = 7701", -1));
    }

    private string Fields(int lappsetId)
    {
        DataTable rows = DBUtils.ExecuteDataSet(ctx, "SELECT FFIELD FROM T_BAS_WRAPPSETDETIALSTYLE WHERE FLAPPSETID = " + lappsetId + " ORDER BY FNUMBERDISPLAY, FDETIALENTRYID").Tables[0];
        return string.Join(",", rows.Rows.Cast<DataRow>().Select(r => (string)r["FFIELD"]));
    }

    [Fact]
    public void TheLightAppChannelWritesOneSummaryForEachUserWithTheirMessages()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNUSERSUMMARY WHERE FLAPPSETID = 7702; DELETE FROM T_BAS_WARNLIGHTAPPSUMMARY WHERE FLAPPSETID = 7702;"
            + " DELETE FROM T_BAS_WARNLIGHTAPPMSG WHERE FLAPPSETID = 7702; DELETE FROM T_BAS_WARNUSERMESSAGE WHERE FWARNMSGID = 'tl-c4'");
        var message = new Kingdee.BOS.Core.Warn.Message.WarnMessage();
        var item = new Kingdee.BOS.Core.Warn.Message.WarnMessageItem();
        message.UserWarnMessageCollection.Add(ctx.UserId, item);
        var sent = new Kingdee.BOS.Core.Warn.Message.WarnSendMessageCollection();
        sent.AddWarnMessage(item, ctx.UserId, "tl-c4");
        var parsing = new Kingdee.BOS.App.Core.Warn.ParsingContext(ctx, new Kingdee.BOS.Core.Warn.WarnSoultionData("tl-p2", null, null, null), message, null) { WarnSendMessageCollection = sent };
        var channel = new Kingdee.BOS.App.Core.Warn.Channel.LightAppWarnMessageChannel(parsing);
        Assert.True(channel.Send(ctx, message).Successful);
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_WARNLIGHTAPPSUMMARY WHERE FLAPPSETID = 7702", -1));

        parsing.WarnLightAppSetting = new WarnLightAppSetting { Id = 7702, WarnSoluctionId = "tl-p2", ContentFormat = "有{0}张单据逾期", WarnLightAppDetialSetting = new WarnLightAppDetialSetting() };
        Assert.True(channel.Send(ctx, message).Successful);
        Assert.Equal(ctx.UserId + ":" + ctx.UserId + ":tl-c4", DBUtils.ExecuteScalar<string>(ctx, "SELECT U.FUSERID || ':' || M.FUSERID || ':' || M.FWARNMSGID FROM T_BAS_WARNLIGHTAPPSUMMARY S"
            + " INNER JOIN T_BAS_WARNUSERSUMMARY U ON U.FSUMMARYID = S.FID INNER JOIN T_BAS_WARNLIGHTAPPMSG A ON A.FSUMMARYID = S.FID"
            + " INNER JOIN T_BAS_WARNUSERMESSAGE M ON M.FLAPPMSGID = A.FMSGID WHERE S.FLAPPSETID = 7702"));
        Assert.Equal(ctx.UserId, Assert.Single(message.SendLightAppMessageCollection).Value.UserId);
    }
}

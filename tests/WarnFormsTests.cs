using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Warn.Message;
using Newtonsoft.Json.Linq;
using Xunit;

// The warn service's reads and deletes through the forms db/31_warnforms.sql ships (warn.md W2's message setting and run records).
public class WarnFormsTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void APlansMessageSettingIsReadWithItsTextsFlagsAndLimit()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNMESSAGESET WHERE FID = 't31ms'; DELETE FROM T_BAS_WARNMESSAGESET_L WHERE FID = 't31ms';"
            + " INSERT INTO T_BAS_WARNMESSAGESET (FID, FRECEIVERVALUE, FSENDMODES, FSENDERID, FRESULTMAXNUM, FMAILMESSAGE, FCANPROCESSMSG) VALUES ('t31ms', '', 3, 1, 50, true, '1');"
            + " INSERT INTO T_BAS_WARNMESSAGESET_L (FPKID, FID, FLOCALEID, FTITLE, FCONTENT) VALUES ('t31ms', 't31ms', 2052, '标题', '内容')");
        var setting = (WarnMessageSetting)Program.Call("IWarnService", "GetWarnMessageSetting", new JArray("t31ms"));
        Assert.Equal("标题/内容/3", setting.TitleSetting + "/" + setting.ContentSetting + "/" + (int)setting.SendModes);
        Assert.True(setting.IsSendEMailMsg && setting.CanProcessMsg && !setting.IsSSendMobileMsg);
        Assert.Equal("监控记录数超出上限（50），请重新设置合理的监控条件。", setting.SendMessageRule.OutOffTitleSetting);
        Assert.Null(((WarnMessageSetting)Program.Call("IWarnService", "GetWarnMessageSetting", new JArray("t31none"))).WarnMessageSetDataObject);
    }

    [Fact]
    public void DeletingARunsRecordTakesItsDetailsAlong()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNEXECUTEDETAIL WHERE FDETAILID LIKE 't31%'; DELETE FROM T_BAS_WARNEXECUTERESULT WHERE FEXECUTERESULTID LIKE 't31%';"
            + " INSERT INTO T_BAS_WARNEXECUTERESULT (FEXECUTERESULTID, FWARNID) VALUES ('t31r', 'w'), ('t31k', 'w');"
            + " INSERT INTO T_BAS_WARNEXECUTEDETAIL (FDETAILID, FEXECUTERESULTID, FTITLE) VALUES ('t31d1', 't31r', 'a'), ('t31d2', 't31r', 'b'), ('t31d3', 't31k', 'c')");
        Program.Call("IWarnService", "DeleteWarnExecuteResult", new JArray("t31r"));
        Assert.Equal("t31k/t31d3", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FEXECUTERESULTID, ',') FROM T_BAS_WARNEXECUTERESULT WHERE FEXECUTERESULTID LIKE 't31%'")
            + "/" + DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FDETAILID, ',') FROM T_BAS_WARNEXECUTEDETAIL WHERE FDETAILID LIKE 't31%'"));
    }

    [Fact]
    public void DisplayRecordsAreSavedThroughTheirFormUpToTheLicenceCheck()
    {
        var message = new WarnMessage();
        var info = ((Kingdee.BOS.Core.Metadata.FormMetadata)new Kingdee.BOS.App.Core.MetaDataService().Load(ctx, "BAS_WarnDisplayMsg", true)).BusinessInfo;
        var record = new SendDisplayWarnMessage(info.GetDynamicObjectType()) { WarnMessageItem = new WarnMessageItem { MessageDetialPKId = "t31msg" } };
        record["FUserID"] = 1;
        message.SendDisplayWarnMessageCollection.Add(record);
        var channel = new Kingdee.BOS.App.Core.Warn.Channel.WarnMsgDisplayChannel(new Kingdee.BOS.App.Core.Warn.ParsingContext(ctx, new Kingdee.BOS.Core.Warn.WarnSoultionData("t31", null, null, null), message, null));
        var refusal = Record.Exception(() => channel.Send(ctx, message));
        Assert.Equal("t31msg", record["FidMsgID"]);
        Assert.Contains("OnlyViewVerifier", refusal?.ToString() ?? "saved");
        // A record's data holds the plan's display fields, a mapped whole amount beyond the int range as it is.
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNDISPLAYMAIN WHERE FID = 99131; DELETE FROM T_BAS_WARNDISPLAYENTRY WHERE FID = 99131;"
            + " INSERT INTO T_BAS_WARNDISPLAYMAIN (FID, FWARNID) VALUES (99131, 't31'); INSERT INTO T_BAS_WARNDISPLAYENTRY (FENTRYID, FID, FSEQ, FFIELDKEY) VALUES (99132, 99131, 1, 'A.FAmount')");
        var values = new Kingdee.BOS.Core.Warn.VariableValueDictionary();
        values.Set("{A.FAmount}_Value", 3000000000.00m);
        Assert.Equal(3000000000m, Kingdee.BOS.App.Core.Warn.WarnDetailDisplayHelper.GetDisplayFieldKeyValue(values, ctx, "t31")["FAmount"]);
    }

    [Fact]
    public void ACardReplacesTheUsersCardOfThePlanAndIsSavedUpToTheLicenceCheck()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_WARNCARDDISPLAYDATA WHERE FWARNID = 't31w'; DELETE FROM T_BAS_WARNUSERCARD WHERE FWARNID = 't31w';"
            + " INSERT INTO T_BAS_WARNCARDDISPLAYDATA (FID, FWARNID, FUSERID) VALUES ('t31c1', 't31w', 7), ('t31c2', 't31w', 8)");
        var message = new WarnMessage();
        var info = ((Kingdee.BOS.Core.Metadata.FormMetadata)new Kingdee.BOS.App.Core.MetaDataService().Load(ctx, "BAS_WarnCardMsg", true)).BusinessInfo;
        var card = new SendWarnCardMessage(info.GetDynamicObjectType()) { WarnMessageItem = new WarnMessageItem { MessageDetialPKId = "t31msg" } };
        card["FUserID"] = 7;
        card["FWarnId"] = "t31w";
        message.SendWarnCardMessageCollection.Add(card);
        var channel = new Kingdee.BOS.App.Core.Warn.Channel.WarnCardMessageChannel(new Kingdee.BOS.App.Core.Warn.ParsingContext(ctx, new Kingdee.BOS.Core.Warn.WarnSoultionData("t31", null, null, null), message, null));
        var refusal = Record.Exception(() => channel.Send(ctx, message));
        Assert.Contains("OnlyViewVerifier", refusal?.ToString() ?? "saved");
        Assert.Equal("t31c2", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FID, ',') FROM T_BAS_WARNCARDDISPLAYDATA WHERE FWARNID = 't31w'"));
        Assert.Equal("7:1:1", DBUtils.ExecuteScalar<string>(ctx, "SELECT FUSERID || ':' || FISSHOW || ':' || FSTATUS FROM T_BAS_WARNUSERCARD WHERE FWARNID = 't31w'"));
    }
}

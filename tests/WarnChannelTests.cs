using System.Collections.Generic;
using System.IO;
using Kingdee.BOS;
using Kingdee.BOS.App.Core.Warn;
using Kingdee.BOS.App.Core.Warn.Channel;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Log;
using Xunit;

// The alert channels (src/Warn/Channel) on one merged message for one receiver, as a plan run's send step hands it to them.
public class WarnChannelTests
{
    private readonly Context ctx = Program.Start();

    public WarnChannelTests()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID = 99601; DELETE FROM T_BAS_SMSSENDLOG WHERE FPHONE = '13800099601';"
            + " INSERT INTO T_SEC_USER (FUSERID, FNAME, FFORBIDSTATUS, FUSERACCOUNT, FPHONE, FEMAIL) VALUES (99601, 'tc user', 'A', 'tcuser', '13800099601', 'tc@erp.local')");
    }

    private BusinessInfo Form(string id)
    {
        return ((FormMetadata)new Kingdee.BOS.App.Core.MetaDataService().Load(ctx, id, true)).BusinessInfo;
    }

    // One merged message to user 99601 with one detail whose title is longer than a detail keeps.
    private ParsingContext Message()
    {
        var item = new WarnMessageItem { MessageEntity_L = new MessageEntity_L { Title = new LocaleValue("TC001", 2052), Content = new LocaleValue("单据 TC001 逾期", 2052) } };
        var detail = new SendDetialWarnMessage(Form("BAS_WARNINSIDEMESSAGE").GetDynamicObjectType()) { WarnMessageItem = item };
        detail["FTitle_L"] = new LocaleValue(new string('单', 210), 2052);
        detail["FContent_L"] = new LocaleValue("单据 TC001 逾期", 2052);
        var merged = new SendWarnMessage(Form("BAS_WARNMERGEMESSAGE").GetDynamicObjectType())
        {
            Id = "tc-g1", UserId = 99601, WarnMessageItems = new List<WarnMessageItem> { item }, SendDetialMessages = new List<SendDetialWarnMessage> { detail }
        };
        merged["FMergeTitle_L"] = new LocaleValue("共1张单据逾期", 2052);
        merged["FWARNID"] = "tc-p1";
        var message = new WarnMessage { IsSendMobileMessage = true, MessageSetting = new WarnMessageSetting { MobileMsgNumber = 10 } };
        message.SendWarnMessageCollection.Add(merged);
        message.UserWarnMessageCollection.Add(99601, item);
        return new ParsingContext(ctx, new WarnSoultionData("tc-p1", null, null, null), message, new WarnSchedule { WarnId = "tc-p1", WarnName = "逾期订单", WarnObject = "TC_Object" });
    }

    // Runs a send with the log written to a file of its own and gives what was logged.
    private string Logged(System.Action send)
    {
        string file = Path.GetTempFileName();
        Logger.LogFile = file;
        try
        {
            send();
        }
        finally
        {
            Logger.LogFile = null;
        }
        string text = File.ReadAllText(file);
        File.Delete(file);
        return text;
    }

    [Fact]
    public void InternalMessagesAreCutToTheirLengthsAndSavedUpToTheLicenceCheck()
    {
        var parsing = Message();
        var refusal = Record.Exception(() => new NomalWarnMessageChannel(parsing).Send(ctx, parsing.WarnMessage));
        Assert.Contains("Save of BAS_WARNINSIDEMESSAGE", refusal?.Message ?? "saved");
        var title = (LocaleValue)parsing.WarnMessage.SendWarnMessageCollection[0].SendDetialMessages[0]["FTitle_L"];
        Assert.Equal(new string('单', 197) + "...", title[2052]);
    }

    [Fact]
    public void TheChatPlatformMessagesAreSignedWithTheAlertPublicAccount()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_PUBLICACCOUNT WHERE FNUMBER = 'SYS_YWJK'");
        var parsing = Message();
        Assert.Contains("the publicaccount is empty", Logged(() => new XunTongMessageChannel(parsing).Send(ctx, parsing.WarnMessage)));
        // With the account the message goes to the chat platform, whose answer (not configured here) the channel leaves to the platform's log.
        DBUtils.Execute(ctx, "INSERT INTO T_BAS_PUBLICACCOUNT (FID, FACCOUNTID, FACCOUNTKEY, FNUMBER) VALUES (99302, 'XT01', 'key', 'SYS_YWJK')");
        string log = Logged(() => Assert.True(new XunTongMessageChannel(parsing).Send(ctx, parsing.WarnMessage).Successful));
        Assert.Contains("create xuntong messasge new hanlder", log);
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_PUBLICACCOUNT WHERE FNUMBER = 'SYS_YWJK'");
    }

    [Fact]
    public void AnSmsGoesToTheReceiversPhoneOnlyWithinTheNumberAllowed()
    {
        var parsing = Message();
        var channel = new MobileWarnMessageChannel(parsing);
        var sms = Assert.Single(channel.GetSmsInfoList(ctx, parsing.WarnMessage));
        Assert.Equal("13800099601:共1张单据逾期", sms.PhoneInfos[0].Phone + ":" + sms.SMSMessage);
        parsing.WarnMessage.MessageSetting.MobileMsgNumber = 0;
        Assert.True(channel.Send(ctx, parsing.WarnMessage).Successful);
        Assert.Equal(0, DBUtils.ExecuteScalar<int>(ctx, "SELECT COUNT(1) FROM T_BAS_SMSSENDLOG WHERE FPHONE = '13800099601'", -1));
        // Within the number the gateway is asked; with no gateway configured here it refuses, and the refusal is logged.
        parsing.WarnMessage.MessageSetting.MobileMsgNumber = 1;
        Assert.True(channel.Send(ctx, parsing.WarnMessage).Successful);
        Assert.Equal("短信配置未启用", DBUtils.ExecuteScalar<string>(ctx, "SELECT FERRORINFO FROM T_BAS_SMSSENDLOG WHERE FPHONE = '13800099601'", ""));
    }

    [Fact]
    public void WorkChatCardsGoToEachReceiverAndTheUnreachablePlatformIsLogged()
    {
        var parsing = Message();
        string log = Logged(() => Assert.True(new QywxDdMessageChannel(parsing).Send(ctx, parsing.WarnMessage).Successful));
        Assert.Contains("ThirdPlatformMsgService send failed appId:10701 users:99601", log);
    }

    [Fact]
    public void AMailIsBuiltForEachReceiverWithAnAddressAndGoesToTheSendersServer()
    {
        var parsing = Message();
        var channel = new MailWarnMessageChannel(parsing);
        var result = new Kingdee.BOS.BusinessEntity.ResultInfo<Kingdee.BOS.Core.Warn.Enums.WarnEnums.ExecuteStatus> { Successful = true };
        var mail = Assert.Single(channel.GetMailWarnMessageInfoList(ctx, parsing.WarnMessage, result));
        Assert.Equal("tc@erp.local", mail.ReceiverMail);
        Assert.Contains("<td>1</td><td>TC001</td><td>单据 TC001 逾期</td>", mail.MailWarnContent);
        Assert.True(result.Successful);
        // The sender's account sends through a server at this machine's closed port 9: the mail server does not answer.
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_MAILACCOUNT WHERE FUSERID = 99601; DELETE FROM T_BAS_MAILSERVER WHERE FID = 'tc-s1';"
            + " INSERT INTO T_BAS_MAILSERVER (FID, FMAILSERVER, FSMTPPORT) VALUES ('tc-s1', '127.0.0.1', '9');"
            + " INSERT INTO T_BAS_MAILACCOUNT (FID, FUSERID, FACCOUNT, FEMAILADDRESS, FUSERNAME, FSENDMAILSERVER) VALUES ('tc-a1', 99601, 'tc', 'tc@erp.local', 'tc', 'tc-s1')");
        parsing.WarnMessage.SendWarnMessageCollection[0]["FSENDERID_Id"] = 99601;
        string log = Logged(() => channel.Send(ctx, parsing.WarnMessage));
        Assert.Contains("The mail server 127.0.0.1 is not reachable", log);
    }
}

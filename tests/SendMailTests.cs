using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// ISendMailService.Send with an explicit server, as the host calls it; the SMTP gateway is unreachable here.
public class SendMailTests
{
    private readonly Context ctx = Program.Start();

    private static ResultInfo Send(string title, string host, params string[] to)
    {
        return (ResultInfo)Program.Call("ISendMailService", "Send",
            new JArray(host, 25, false, "sender@example.com", "sender", "pwd", title, "body", new JArray(to)));
    }

    [Fact]
    public void AnUnreachableServerIsReportedAsAWrongServerSetting()
    {
        ResultInfo result = Send("title", "127.0.0.1", "a@example.com");
        Assert.False(result.Successful);
        Assert.Equal("发送服务器或端口号设置不正确，请联系管理员进行修改配置。", result.Message);
    }

    [Fact]
    public void MailIsCheckedBeforeItIsSent()
    {
        Assert.Equal("请填写邮件标题和内容!", Send("", "127.0.0.1", "a@example.com").Message);
        Assert.Equal("请填写发送服务器地址、发送人邮箱和账号!", Send("title", "", "a@example.com").Message);
        Assert.Equal("电子邮件地址不合法！not-a-mail", Send("title", "127.0.0.1", "a@example.com", "not-a-mail").Message);
        // Blank receivers are skipped, so a list of only blanks has no receiver.
        Assert.Equal("请添加收件人邮箱地址!", Send("title", "127.0.0.1", " ").Message);
    }

    [Fact]
    public void ContactsOfUsersComeWithTheirPhonesAndMails()
    {
        Kingdee.BOS.App.Data.DBUtils.Execute(ctx, "DELETE FROM T_SEC_USER WHERE FUSERID = 8269; INSERT INTO T_SEC_USER (FUSERID, FNAME, FPHONE, FEMAIL) VALUES (8269, 'm69', '13900008269', 'm69@example.com')");
        var contacts = JArray.FromObject(Program.Call("ISendMailService", "GetUserContacts", JArray.Parse("[[8269]]")));
        Assert.Equal("m69@example.com", (string)contacts.Single()["Email"]);
        Assert.Empty(JArray.FromObject(Program.Call("ISendMailService", "GetUserContacts", JArray.Parse("[[]]"))));
    }

    // Root-mz 69: a user's mail account is loaded with its sending server (a base-data reference); an account with no server gives only the sender.
    [Fact]
    public void AMailAccountIsLoadedWithTheSettingsOfItsServer()
    {
        Kingdee.BOS.App.Data.DBUtils.Execute(ctx, "DELETE FROM T_BAS_MAILACCOUNT WHERE FUSERID IN (8271, 8272); DELETE FROM T_BAS_MAILSERVER WHERE FID = 's8271';"
            + " INSERT INTO T_BAS_MAILSERVER (FID, FMAILSERVER, FSMTPPORT, FSSL) VALUES ('s8271', 'smtp.local', '2525', '1');"
            + " INSERT INTO T_BAS_MAILACCOUNT (FID, FUSERID, FACCOUNT, FEMAILADDRESS, FUSERNAME, FPASSWORD, FSENDMAILSERVER) VALUES"
            + " ('a8271', 8271, 'u71', 'u71@example.com', 'u71', ' pw ', 's8271'), ('a8272', 8272, 'u72', 'u72@example.com', 'u72', 'x', NULL)");
        var info = (Kingdee.BOS.Msg.EmailMessageInfo)Program.Call("ISendMailService", "GetEmailMessageInfoByUserId", JArray.Parse("[8271]"));
        Assert.Equal("smtp.local|2525|True|pw|u71@example.com", string.Join("|", info.SmtpHost, info.SmtpPort, info.EnableSSL, info.Password, info.From));
        info = (Kingdee.BOS.Msg.EmailMessageInfo)Program.Call("ISendMailService", "GetEmailMessageInfoByUserId", JArray.Parse("[8272]"));
        Assert.Equal("|u72@example.com", info.SmtpHost + "|" + info.From);
        Assert.False((bool)Program.Call("ISendMailService", "CheckMailServerSet", JArray.Parse("[8273]")));
    }
}

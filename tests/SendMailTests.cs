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

    [Fact]
    public void AUsersMailAccountGivesItsServerSettingsAndSendsThroughIt()
    {
        Kingdee.BOS.App.Data.DBUtils.Execute(ctx, "DELETE FROM T_BAS_MAILSERVER WHERE FID = 't69s'; DELETE FROM T_BAS_MAILACCOUNT WHERE FID IN ('t69a', 't69b');"
            + " INSERT INTO T_BAS_MAILSERVER (FID, FMAILSERVER, FSMTPPORT, FSSL) VALUES ('t69s', '127.0.0.1', '2525', '1');"
            + " INSERT INTO T_BAS_MAILACCOUNT (FID, FUSERID, FEMAILADDRESS, FACCOUNT, FSENDMAILSERVER, FUSERNAME, FPASSWORD) VALUES"
            + " ('t69a', 6901, 'u@example.com', 'u69', 't69s', 'u', 'p '), ('t69b', 6902, 'v@example.com', 'v69', NULL, 'v', 'p')");
        var info = (Kingdee.BOS.Msg.EmailMessageInfo)Program.Call("ISendMailService", "GetEmailMessageInfoByUserId", new JArray(6901));
        Assert.Equal(new object[] { "127.0.0.1", 2525, true, "p", "u69" }, new object[] { info.SmtpHost, info.SmtpPort, info.EnableSSL, info.Password, info.FromName });
        var noServer = (Kingdee.BOS.Msg.EmailMessageInfo)Program.Call("ISendMailService", "GetEmailMessageInfoByUserId", new JArray(6902));
        Assert.Equal(new object[] { null, "v@example.com" }, new object[] { noServer.SmtpHost, noServer.From });
        Assert.False((bool)Program.Call("ISendMailService", "CheckMailServerSet", new JArray(6903)));
        var sent = (ResultInfo)Program.Call("ISendMailService", "Send", new JArray(6901, "title", "body", new JArray("a@example.com")));
        Assert.Equal("发送服务器或端口号设置不正确，请联系管理员进行修改配置。", sent.Message);
    }
}

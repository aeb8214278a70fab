using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// Mailing the bill of an open form (root-mz 67), the form view handed in by the caller: the sender's own account is used, the export of the
// bill stops at the web layer, which is not here, and the mail at the unreachable SMTP server.
public class SendMailViewTests
{
    private readonly Context ctx = Program.Start();

    public SendMailViewTests()
    {
        string dir = System.IO.Path.GetDirectoryName(new System.Uri(typeof(SendMailViewTests).Assembly.CodeBase).LocalPath);
        Kingdee.BOS.App.Data.DBUtils.Execute(ctx, System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "data", "BOS_TestBill.sql")));
    }

    private static ResultInfo Send(long sender, bool pdf)
    {
        return (ResultInfo)Program.Call("ISendMailService", "Send", JArray.Parse("[{'BillBusinessInfo':'BOS_TestBill','BusinessInfo':'BOS_TestBill'}," + sender
            + ",'t','m',['a@example.com'],['100001']," + pdf.ToString().ToLower() + ",false]"));
    }

    [Fact]
    public void TheViewsBillIsMailedFromTheSendersOwnAccount()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_MAILACCOUNT WHERE FUSERID IN (8267, 8268); DELETE FROM T_BAS_MAILSERVER WHERE FID = 's8267';"
            + " INSERT INTO T_BAS_MAILSERVER (FID, FMAILSERVER, FSMTPPORT, FSSL) VALUES ('s8267', '127.0.0.1', '25', '0');"
            + " INSERT INTO T_BAS_MAILACCOUNT (FID, FUSERID, FACCOUNT, FEMAILADDRESS, FUSERNAME, FPASSWORD, FSENDMAILSERVER) VALUES ('a8267', 8267, 'u67', 'u67@example.com', 'u67', 'pw', 's8267')");
        Assert.Equal("请设置当前用户的邮件发送服务器地址！", Send(8268, false).Message);
        Assert.Equal("The mail server 127.0.0.1 is not reachable.", Send(8267, false).Message);
        Assert.Contains("NoteExportService.GetExportFilesWithFileName (the web layer is not here)", Send(8267, true).Message);
    }
}

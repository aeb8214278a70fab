using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// ISendMailService.SendMailFromVirtualAcount: the system's virtual send account and its server, as the host resolves and calls it.
public class SendMailVirtualAccountTests
{
    private readonly Context ctx = Program.Start();

    private ResultInfo Send()
    {
        return (ResultInfo)Program.Call("ISendMailService", "SendMailFromVirtualAcount", new JArray(new JArray("a@example.com"), "subject", "body"));
    }

    [Fact]
    public void WithoutAVirtualAccountNothingIsSentAndWithOneTheUnreachableServerIsReported()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_MAILVIRTUALACCOUNT; DELETE FROM T_BAS_MAILSERVER WHERE FID = 't84s'");
        ResultInfo none = Send();
        Assert.False(none.Successful);
        Assert.Equal("获取邮箱虚拟账户失败。", none.Message);

        DBUtils.Execute(ctx, "INSERT INTO T_BAS_MAILSERVER (FID, FMAILSERVER, FSMTPPORT) VALUES ('t84s', '127.0.0.1', '25');"
            + " INSERT INTO T_BAS_MAILVIRTUALACCOUNT (FID, FACCOUNT, FEMAILADDRESS, FUSERNAME, FPASSWORD, FMAILSERVER) VALUES (8401, 'sys', 'sys@example.com', 'sys', 'p', 't84s')");
        ResultInfo sent = Send();
        Assert.False(sent.Successful);
        Assert.Contains("127.0.0.1 is not reachable", sent.Message);
    }
}

using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IEMailMsgProcessService: mail approval runs on its simple passport, which enabling creates and disabling forbids.
public class EMailMsgProcessTests
{
    private readonly Context ctx = Program.Start();

    private string Status()
    {
        return (string)DBUtils.ExecuteScalar(ctx, "SELECT FFORBIDSTATUS || ':' || CAST(FVALIDITYTIME AS INT) FROM T_SEC_SIMPLEPASSPORT WHERE FAPPID = 'BMMailApprovalApp'");
    }

    [Fact]
    public void EnablingCreatesThePassportThatSignsLinksUntilDisabled()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_SEC_SIMPLEPASSPORT WHERE FAPPID = 'BMMailApprovalApp'");
        Program.Call("IEMailMsgProcessService", "DisableMailProcess", new JArray());
        Assert.Null(Status());
        Assert.Equal("", Program.Call("IEMailMsgProcessService", "CreateApprovalUrl", new JArray("administrator", "A1", "BD_T3", "http://erp", "1")));

        Program.Call("IEMailMsgProcessService", "EnableMailProcess", new JArray(2.0));
        Assert.Equal("A:2880", Status());
        var url = (string)Program.Call("IEMailMsgProcessService", "CreateApprovalUrl", new JArray("administrator", "A1", "BD_T3", "http://erp", "1"));
        Assert.StartsWith("http://erp/html5/index.aspx?ud=", url);
        Assert.True(url.Length > 60);
        Assert.Equal("", Program.Call("IEMailMsgProcessService", "CreateApprovalUrl", new JArray("", "A1", "BD_T3", "http://erp", "1")));

        Program.Call("IEMailMsgProcessService", "DisableMailProcess", new JArray());
        Assert.Equal("B:2880", Status());
        Assert.Equal("", Program.Call("IEMailMsgProcessService", "CreateApprovalUrl", new JArray("administrator", "A1", "BD_T3", "http://erp", "1")));
        Program.Call("IEMailMsgProcessService", "EnableMailProcess", new JArray(1.0));
        Assert.Equal("A:1440", Status());
        Assert.Equal(1L, DBUtils.ExecuteScalar(ctx, "SELECT COUNT(*) FROM T_SEC_SIMPLEPASSPORT WHERE FAPPID = 'BMMailApprovalApp'"));
    }
}

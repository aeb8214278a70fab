using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// ISMSService.DeleteSmsExceptionLog on the SMS send log, as the host resolves and calls it.
public class SMSSendLogTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void OnlyTheGivenFailureRowsAreDeleted()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_SMSSENDLOG WHERE FID BETWEEN 8501 AND 8509;"
            + " INSERT INTO T_BAS_SMSSENDLOG (FID, FPHONE, FERRORCODE) VALUES (8501, '1', 1), (8502, '2', 1), (8503, '3', 1)");
        Program.Call("ISMSService", "DeleteSmsExceptionLog", new JArray { new JArray(8501, 8503) });
        Assert.Equal("8502", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FID::text, ',') FROM T_BAS_SMSSENDLOG WHERE FID BETWEEN 8501 AND 8509", ""));
    }
}

using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.HelpAssistant;
using Newtonsoft.Json.Linq;
using Xunit;

// IHelpAssistantService.IsExistHelpAssistInfo as the host resolves and calls it.
public class HelpAssistantTests
{
    private readonly Context ctx = Program.Start();

    private static ResultInfo<NewHelpShowInfo> IsExist(JToken formInfo)
    {
        return (ResultInfo<NewHelpShowInfo>)Program.Call("IHelpAssistantService", "IsExistHelpAssistInfo", new JArray(formInfo));
    }

    [Fact]
    public void SystemHelpWithContentExistsUnderItsYunId()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_HELPASSISTANTDETAIL WHERE FENTRYID IN (8801, 8802); DELETE FROM T_BAS_HELPASSISTANTENTRY WHERE FID IN (8801, 8802);"
            + " DELETE FROM T_BAS_HELPASSISTANTINFO WHERE FID IN (8801, 8802); DELETE FROM T_BAS_HELPASSISTANTRED WHERE FID IN (8801, 8802, 8803);"
            + " INSERT INTO T_BAS_HELPASSISTANTINFO (FID, FYYID, FSUBSYSID, FHELPTYPE, FFORBIDSTATUS, FDOCUMENTSTATUS) VALUES (8801, '8803', 'T8SYS', '系统', 'A', 'C'), (8802, NULL, 'T8EMPTY', '系统', 'A', 'C');"
            + " INSERT INTO T_BAS_HELPASSISTANTENTRY (FENTRYID, FID) VALUES (8801, 8801), (8802, 8802); INSERT INTO T_BAS_HELPASSISTANTDETAIL (FDETAILID, FENTRYID) VALUES (8801, 8801)");

        var found = IsExist(new JObject { ["HelpType"] = 0, ["subsystemId"] = "T8SYS" });
        Assert.True(found.Successful);
        Assert.True(found.Result.IsExist);
        Assert.Equal(8803, found.Result.FID);
        Assert.False(found.Result.IsShowRed);

        // A header whose entry has no detail row counts as no help.
        var empty = IsExist(new JObject { ["HelpType"] = 0, ["subsystemId"] = "T8EMPTY" });
        Assert.True(empty.Successful);
        Assert.False(empty.Result.IsExist);
        Assert.Equal(-1, empty.Result.FID);
    }

    [Fact]
    public void MissingFormInfoFails()
    {
        var result = IsExist(JValue.CreateNull());
        Assert.False(result.Successful);
        Assert.Equal("params is null !", result.Message);
        Assert.False(result.Result.IsExist);
    }
}

using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.HelpAssistant;
using Newtonsoft.Json.Linq;
using Xunit;

// IHelpAssistantService.IsExistHelpAssistInfo and GetHelpAssistInfo as the host resolves and calls them.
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

    [Fact]
    public void HelpOfAScreenComesWithItsEntriesAndTheirDetails()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_HELPASSISTANTDETAIL WHERE FENTRYID = 8811; DELETE FROM T_BAS_HELPASSISTANTENTRY WHERE FID = 8811; DELETE FROM T_BAS_HELPASSISTANTINFO WHERE FID = 8811;"
            + " INSERT INTO T_BAS_HELPASSISTANTINFO (FID, FYYID, FNAME, FSUBSYSID, FHELPTYPE, FFORBIDSTATUS, FDOCUMENTSTATUS) VALUES (8811, '8812', 'h', 'T8SYS2', '系统', 'A', 'C');"
            + " INSERT INTO T_BAS_HELPASSISTANTENTRY (FENTRYID, FID, FTITLE, FTYPE) VALUES (8811, 8811, 'guide', 'video');"
            + " INSERT INTO T_BAS_HELPASSISTANTDETAIL (FDETAILID, FENTRYID, FURL, FTEXTTITLE, FTAG) VALUES (8811, 8811, 'http://127.0.0.1/h', 'intro', 'new')");
        var help = JToken.FromObject(Program.Call("IHelpAssistantService", "GetHelpAssistInfo", new JArray(new JObject { ["HelpType"] = 0, ["subsystemId"] = "T8SYS2" })));
        Assert.True((bool)help["Successful"]);
        Assert.Equal("guide", (string)help["Result"]["Contents"][0]["CTitle"]);
        Assert.Equal("http://127.0.0.1/h", (string)help["Result"]["Contents"][0]["Details"][0]["Url"]);
        // A help header without entries comes back alone.
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_HELPASSISTANTINFO WHERE FID = 8813; INSERT INTO T_BAS_HELPASSISTANTINFO (FID, FYYID, FNAME, FSUBSYSID, FHELPTYPE, FFORBIDSTATUS, FDOCUMENTSTATUS) VALUES (8813, '8814', 'bare', 'T8SYS3', '系统', 'A', 'C')");
        var bare = JToken.FromObject(Program.Call("IHelpAssistantService", "GetHelpAssistInfo", new JArray(new JObject { ["HelpType"] = 0, ["subsystemId"] = "T8SYS3" })));
        Assert.True((bool)bare["Successful"]);
        Assert.Equal("bare", (string)bare["Result"]["Name"]);
        Assert.Empty(bare["Result"]["Contents"]);
    }
}

using System.Collections.Generic;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// The metadata change log (IMetaDataService.GetMetadataLog, GetMetadataLogDetail) and the developers' check-out locks
// (ISQLScriptService), as the host resolves and calls them.
public class MetadataLogTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void TheLogListsAnObjectsChangesNewestFirstWithTheirXml()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_METADATALOG WHERE FOBJECTID = 'T82_FORM';"
            + " INSERT INTO T_BAS_METADATALOG (FID, FOBJECTID, FUSERID, FEDITTYPE, FTYPE, FKERNELXML, FCREATETIME) VALUES"
            + " (8201, 'T82_FORM', " + ctx.UserId + ", 'Save', 0, '<a/>', now() - interval '1 day'), (8202, 'T82_FORM', " + ctx.UserId + ", 'Publish', 0, '<b/>', now()),"
            + " (8203, 'T82_FORM', " + ctx.UserId + ", 'Save', 2, '<c/>', now())");
        var log = (DynamicObjectCollection)Program.Call("IMetaDataService", "GetMetadataLog", new JArray("T82_FORM", 0));
        Assert.Equal(new List<object> { 8202L, 8201L }, new List<object> { log[0]["PK"], log[1]["PK"] });
        Assert.Equal("<a/>", (string)Program.Call("IMetaDataService", "GetMetadataLogDetail", new JArray(8201, 0)));
    }

    [Fact]
    public void AnObjectIsCheckedOutOnceAndTellsWhoHoldsIt()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_METADATAMANAGER WHERE FOBJECTID = 'T82_FORM'");
        Assert.Equal(0, (int)Program.Call("ISQLScriptService", "IsBusinessObjectCheckedOut", new JArray("BD", "T82_FORM", "dev1")));
        var first = (Dictionary<string, object>)Program.Call("ISQLScriptService", "CheckOutBusinessObject", new JArray("T82_FORM", "dev1"));
        Assert.False((bool)first["FHaveCheckedOut"]);
        var second = (Dictionary<string, object>)Program.Call("ISQLScriptService", "CheckOutBusinessObject", new JArray("T82_FORM", "dev2"));
        Assert.True((bool)second["FHaveCheckedOut"]);
        Assert.Equal("dev1", second["FCheckedOutFUser"]);
        Assert.False((bool)second["FSameUser"]);
        Assert.Equal(1, (int)Program.Call("ISQLScriptService", "IsBusinessObjectCheckedOut", new JArray("BD", "T82_FORM", "DEV1")));
        Assert.Equal(2, (int)Program.Call("ISQLScriptService", "IsBusinessObjectCheckedOut", new JArray("BD", "T82_FORM", "dev2")));
        Program.Call("ISQLScriptService", "CheckInBusinessObject", new JArray("T82_FORM"));
        Assert.Equal(0, (int)Program.Call("ISQLScriptService", "IsBusinessObjectCheckedOut", new JArray("BD", "T82_FORM", "dev1")));
    }
}

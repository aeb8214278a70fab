using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// IViewService loading documents of a form by filter and by key.
public class ViewServiceTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void DocumentsLoadByFilterAndByKeyAndAnUnknownKeyGivesNothing()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BD_DEPARTMENT_L WHERE FDEPTID IN (8081, 8082); DELETE FROM T_BD_DEPARTMENT WHERE FDEPTID IN (8081, 8082);"
            + " INSERT INTO T_BD_DEPARTMENT (FDEPTID, FNUMBER, FMASTERID, FCREATEORGID, FUSEORGID) VALUES (8081, 'D08-A', 8081, 1, 1), (8082, 'D08-B', 8082, 1, 1);"
            + " INSERT INTO T_BD_DEPARTMENT_L (FDEPTID, FLOCALEID, FNAME) VALUES (8081, 2052, '八部')");
        var all = (DynamicObject[])Program.Call("ViewService", "Load", JArray.Parse("['BD_Department',null,null]"));
        Assert.Contains(all, d => (string)d["Number"] == "D08-B");
        var type = ((FormMetadata)new MetaDataService().Load(ctx, "BD_Department")).BusinessInfo.GetDynamicObjectType();
        DynamicObject one = new ViewService().LoadSingle(ctx, 8081L, type);
        Assert.Equal("八部", ((LocaleValue)one["Name"])[2052]);
        Assert.Null(new ViewService().LoadSingle(ctx, 8089L, type));
    }
}

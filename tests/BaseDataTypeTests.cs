using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// IBaseDataService's control strategy and name of a base-data type, read through the META_BaseDataType form and its table.
public class BaseDataTypeTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void ATypeHasItsStoredStrategyAndNameAndAnUnknownOneIsOrganisationSeparated()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_META_BASEDATATYPE WHERE FBASEDATATYPEID LIKE 'T89%'; DELETE FROM T_META_BASEDATATYPE_L WHERE FBASEDATATYPEID LIKE 'T89%';"
            + " INSERT INTO T_META_BASEDATATYPE (FBASEDATATYPEID, FSTRATEGYTYPE) VALUES ('T89_BD', '2');"
            + " INSERT INTO T_META_BASEDATATYPE_L (FBASEDATATYPEID, FLOCALEID, FNAME) VALUES ('T89_BD', " + ctx.UserLocale.LCID + ", '部门')");
        Assert.Equal("2", (string)Program.Call("IBaseDataService", "GetBaseDataPolicyType", new JArray("T89_BD")));
        Assert.Equal("1", (string)Program.Call("IBaseDataService", "GetBaseDataPolicyType", new JArray("T89_NONE")));
        Assert.Equal("部门", (string)Program.Call("IBaseDataService", "GetBaseDataTypeName", new JArray("T89_BD")));
        Assert.Equal("", (string)Program.Call("IBaseDataService", "GetBaseDataTypeName", new JArray("T89_NONE")));
    }

    [Fact]
    public void ADepartmentIsFoundByItsNumberAndItsDeleteStopsAtTheLicence()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BD_DEPARTMENT WHERE FDEPTID IN (89101, 89102); INSERT INTO T_BD_DEPARTMENT (FDEPTID, FNUMBER, FMASTERID, FUSEORGID) VALUES (89101, 'T89D1', 89101, 1)");
        Assert.Equal(89101L, Program.Call("IBaseDataService", "GetBaseDataPkIdByNumber", new JArray("BD_Department", "T89D1", 1)));
        Assert.Null(Program.Call("IBaseDataService", "GetBaseDataPkIdByNumber", new JArray("BD_Department", "T89D9", 1)));
        var e = Assert.ThrowsAny<System.Exception>(() => Program.Call("IDeleteService", "Delete", new JArray("BD_Department", new JArray(89101), null, "Delete")));
        Assert.Contains("licence", (e.InnerException ?? e).Message);
        DBUtils.Execute(ctx, "DELETE FROM T_BD_DEPARTMENT WHERE FDEPTID = 89101");
    }
}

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
}

using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// IBusinessChartService on the user's home-page charts, as the host resolves and calls it.
public class BusinessChartTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void ChartNamesAreUniquePerUserIgnoringCaseAndSpacesAndTheListSkipsThePlaceholder()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_BUSINESSCHART WHERE FID LIKE 't80%'; DELETE FROM T_BAS_BUSINESSCHART_L WHERE FID LIKE 't80%';"
            + " INSERT INTO T_BAS_BUSINESSCHART (FID, FDATASOURCEOBJECT, FSEQ, FCREATORID) VALUES ('t80c1', 'SAL_SaleOrder', 2, " + ctx.UserId + "),"
            + " ('t80c2', 'BOS_BUSINESSCHART', 1, " + ctx.UserId + "), ('t80c3', 'SAL_SaleOrder', 1, 99);"
            + " INSERT INTO T_BAS_BUSINESSCHART_L (FPKID, FID, FLOCALEID, FNAME) VALUES ('t80l1', 't80c1', " + ctx.UserLocale.LCID + ", 'Sales Chart'),"
            + " ('t80l3', 't80c3', " + ctx.UserLocale.LCID + ", 'Stock')");
        Assert.True((bool)Program.Call("IBusinessChartService", "IsExistsSameName", new JArray(" sales chart", null)));
        Assert.False((bool)Program.Call("IBusinessChartService", "IsExistsSameName", new JArray("Sales Chart", "t80c1")));
        Assert.False((bool)Program.Call("IBusinessChartService", "IsExistsSameName", new JArray("Stock", null)));
        var charts = (DynamicObjectCollection)Program.Call("IBusinessChartService", "GetCurrentUserBusinessChartList", new JArray());
        Assert.Equal("t80c1", (string)Assert.Single(charts)["FID"]);
    }
}

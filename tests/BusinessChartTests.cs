using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;
using System;
using System.IO;
using System.Linq;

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

    [Fact]
    public void AChartSumsItsYFieldOverItsDataSourceFormsRowsByItsXField()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(BusinessChartTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")) + "; DELETE FROM T_TEST_BILLENTRY WHERE FID IN (3301, 3302); DELETE FROM T_TEST_BILL WHERE FID IN (3301, 3302);"
            + " INSERT INTO T_TEST_BILL (FID, FBILLNO) VALUES (3301, 'T33-1'), (3302, 'T33-2');"
            + " INSERT INTO T_TEST_BILLENTRY (FENTRYID, FID, FQTY) VALUES (33011, 3301, 2), (33012, 3301, 3), (33021, 3302, 4)");
        var chart = JObject.FromObject(Program.Call("IBusinessChartService", "GetBusinessChartData",
            JArray.Parse("[['BOS_BUSINESSCHART',{FDataSourceObject:'BOS_TestBill',FXFIELDKEY:'FBillNo',FYFIELDKEY:'FQty',FGATHERTYPE:'0',FName:'T33'}],null]")));
        var series = (JObject)chart["seriespointsstore"].Single();
        Assert.Equal("T33", (string)series["name"]);
        Assert.Equal(5.0, (double)series["points"].Single(p => (string)p["xvalue"] == "T33-1")["yvalue"]);
        Assert.Equal(4.0, (double)series["points"].Single(p => (string)p["xvalue"] == "T33-2")["yvalue"]);
    }
}

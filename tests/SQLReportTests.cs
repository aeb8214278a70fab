using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Report;
using Newtonsoft.Json.Linq;
using Xunit;

// ISQLReportService: a simple SQL report put into a temporary table and read back a page at a time.
public class SQLReportTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AReportsRowsAreKeptInATemporaryTableAndPaged()
    {
        DBUtils.Execute(ctx, "CREATE TABLE IF NOT EXISTS T76_RPT (FID int, FNAME varchar(20)); DELETE FROM T76_RPT; INSERT INTO T76_RPT VALUES (1, 'a'), (2, 'b'), (3, 'c')");
        Assert.Contains("数据源不能为空", Assert.ThrowsAny<System.Exception>(() => Program.Call("ISQLReportService", "CreateDirectSqlData", JArray.Parse("[{},null]"))).InnerException.Message);
        var result = (SqlReportQueryResult)Program.Call("ISQLReportService", "CreateDirectSqlData", JArray.Parse("[{},{'SQL':'select FID, FNAME from T76_RPT','SQLType':1}]"));
        var page = (DataTable)Program.Call("ISQLReportService", "GetData", new JArray(result.TableName, 2, 3, "FID"));
        Assert.Equal(new object[] { "b", "c" }, new[] { page.Rows[0]["FNAME"], page.Rows[1]["FNAME"] });
    }

    [Fact]
    public void AFilterValueGoesToTheReportSqlAsAParameter()
    {
        DBUtils.Execute(ctx, "CREATE TABLE IF NOT EXISTS T76_RPT (FID int, FNAME varchar(20)); DELETE FROM T76_RPT; INSERT INTO T76_RPT VALUES (1, 'a'), (2, 'b')");
        var result = (SqlReportQueryResult)Program.Call("ISQLReportService", "CreateDirectSqlData", JArray.Parse("[{'SQLFilterRows':[{'field':{'KeyWord':'@Name'},'value':'b'}]},{'SQL':'select FID, FNAME from T76_RPT where FNAME = @Name','SQLType':1}]"));
        var page = (DataTable)Program.Call("ISQLReportService", "GetData", new JArray(result.TableName, 1, 9, "FID"));
        Assert.Equal(new object[] { 2 }, new[] { page.Rows.Cast<DataRow>().Single()["FID"] });
    }
}

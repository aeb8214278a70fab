using System.Data;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// IDevReportService and IDevReportRuntimeService: cloud report definitions read by subsystem, type and bill, and deleted
// together with their permission objects.
public class DevReportTests
{
    private readonly Context ctx = Program.Start();

    private static object Call(string method, params object[] args)
    {
        return Program.Call("IDevReportService", method, new JArray(args));
    }

    private void Seed()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_DEVREPORT WHERE FREPORTID LIKE 'T23%'; DELETE FROM T_BOS_DEVREPORT_L WHERE FREPORTID LIKE 'T23%';"
            + " DELETE FROM T_SEC_PERMISSIONOBJECT WHERE FITEMID LIKE 'T23%'; DELETE FROM T_SEC_PERMISSIONOBJECTENTRY WHERE FITEMID LIKE 'T23%';"
            + " DELETE FROM T_SEC_PERMISSIONOBJECT_L WHERE FITEMID LIKE 'T23%';"
            + " INSERT INTO T_BOS_DEVREPORT (FREPORTID, FBILLFORMID, FSUBSYSTEMID, FREPORTTYPE) VALUES ('T23R1', 'T23_BILL', 'T23SYS', 1),"
            + " ('T23R2', 'T23_BILL', 'T23SYS', 2), ('T23R3', '', 'T23OTHER', 1);"
            + " INSERT INTO T_BOS_DEVREPORT_L VALUES ('t23l1', 'T23R1', " + ctx.UserLocale.LCID + ", 'bill report'), ('t23l2', 'T23R1', 1033, 'other locale');"
            + " INSERT INTO T_SEC_PERMISSIONOBJECT (FITEMID, FNUMBER) VALUES ('T23R2', 'WNReport');"
            + " INSERT INTO T_SEC_PERMISSIONOBJECTENTRY VALUES ('t23e1', 'T23R2', 'p1'), ('t23e2', 'T23R2', 'p2')");
    }

    [Fact]
    public void ReportsAreListedBySubsystemTypeAndBillWithTheUsersLocaleName()
    {
        Seed();
        DataTable all = ((DataSet)Call("GetReports", new JArray("T23SYS"), 0)).Tables["t_BOS_DevReport"];
        Assert.Equal(new[] { "T23R1", "T23R2" }, all.Rows.Cast<DataRow>().Select(r => (string)r["FREPORTID"]).OrderBy(i => i));
        DataTable bills = ((DataSet)Call("GetReports", new JArray("T23SYS", "T23OTHER"), 1)).Tables[0];
        Assert.Equal(new[] { "T23R1", "T23R3" }, bills.Rows.Cast<DataRow>().Select(r => (string)r["FREPORTID"]).OrderBy(i => i));
        Assert.Equal("bill report", ((DataSet)Call("GetReportDetail", "T23R1")).Tables[0].Rows[0]["FNAME"]);

        DynamicObject template = Assert.Single((DynamicObjectCollection)Program.Call("IDevReportRuntimeService", "GetBillReportTemplate", new JArray("T23_BILL")));
        Assert.Equal("bill report", template["FName"]);
        Assert.Null(Call("GetReportIdByBillFormId", "T23_NONE"));
        Assert.Equal(2, ((DataSet)Call("GetReportsWithDataRule", new JArray("T23SYS"), 0)).Tables[0].Rows.Count);
    }

    [Fact]
    public void SavingUpsertsReportsAndTheirNamesAndGivesMultiReportsAPermissionObject()
    {
        Seed();
        var reports = new DataTable("t_BOS_DevReport");
        foreach (string column in new[] { "FREPORTID", "FBILLFORMID", "FSUBSYSTEMID", "FUSERDEFINE", "FREPORTTYPE", "FSELECTEDPAGE", "FNAME" })
        {
            reports.Columns.Add(column);
        }
        reports.Rows.Add("T23R1", "T23_BILL2", "T23SYS", "1", "1", "p", "2052==new name#%1033==English");
        reports.Rows.Add("T23R4", "", "T23SYS", "0", "2", "", "2052==multi");
        var data = new DataSet();
        data.Tables.Add(reports);
        Assert.Equal(true, new Kingdee.BOS.App.Core.Report.DevReportService().SaveReport(ctx, data));

        Assert.Equal("T23_BILL2", DBUtils.ExecuteScalar<string>(ctx, "SELECT FBILLFORMID FROM T_BOS_DEVREPORT WHERE FREPORTID = 'T23R1'"));
        Assert.Equal("English,new name", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FNAME, ',' ORDER BY FNAME) FROM T_BOS_DEVREPORT_L WHERE FREPORTID = 'T23R1'"));
        Assert.Equal("T23R2,T23R4", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(FITEMID, ',' ORDER BY FITEMID) FROM T_SEC_PERMISSIONOBJECT WHERE FITEMID LIKE 'T23%'"));
        Assert.Equal(3L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_SEC_PERMISSIONOBJECTENTRY WHERE FITEMID = 'T23R4'", 0));
        Assert.Equal("multi", DBUtils.ExecuteScalar<string>(ctx, "SELECT FNAME FROM T_SEC_PERMISSIONOBJECT_L WHERE FITEMID = 'T23R4'"));
        Assert.Equal(false, Call("SaveReport", new JObject { ["other"] = new JArray() }));
    }

    [Fact]
    public void DeletingAReportRemovesItsNamesAndPermissionObject()
    {
        Seed();
        Assert.Equal(true, Call("DeleteReport", "T23R1"));
        Assert.Equal(true, Call("DeleteReport", "T23R2"));
        Assert.Equal(0L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_BOS_DEVREPORT_L WHERE FREPORTID IN ('T23R1', 'T23R2')", 0));
        Assert.Equal(0L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_SEC_PERMISSIONOBJECTENTRY WHERE FITEMID = 'T23R2'", 0));
        Assert.Equal("T23R3", Assert.Single(((DataSet)Call("GetReports", new JArray("T23SYS", "T23OTHER"), 0)).Tables[0].Rows.Cast<DataRow>())["FREPORTID"]);
    }

    [Fact]
    public void KsqlIsTranslatedOncePerTargetDatabase()
    {
        string sql = (string)Program.Call("IDevReportService", "TranslateKSQL", JArray.Parse("[\"SELECT TOP 5 FID FROM T_X\", [0, 2]]"));
        Assert.Equal("--TO SQL SERVER:\nSELECT FID FROM T_X LIMIT 5\n--TO ORACLE:\nSELECT FID FROM T_X LIMIT 5\n", sql);
    }
}

using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
using Xunit;

// The invoice-cloud sync schedule (TaxSyncService.Run, base.md 52) as the host runs it, on the plans, cycles and log of db/31_taxforms.sql.
public class TaxSyncTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void ADuePlanLogsThatNoInvoiceCloudIsSetUpAndMovesToItsNextTime()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_INVOICECLOUDCONFIG; DELETE FROM T_BAS_SYNINVOICEEXECUTION WHERE FBILLNO LIKE 'TX52%';"
            + " DELETE FROM T_BAS_EXCUTECYCLE4TAX WHERE FID = 5201; DELETE FROM T_BAS_TAXADMINISTRATION WHERE FID IN (5201, 5202);"
            + " INSERT INTO T_BAS_EXCUTECYCLE4TAX (FID, FUNIT, FEXECUTETIME, FREPEATINTERVALDAY) VALUES (5201, '1', now() - interval '1 day', 1);"
            + " INSERT INTO T_BAS_TAXADMINISTRATION (FID, FBILLNO, FNAME, FTAXTYPE, FSYNCCYCLE, FTIME) VALUES (5201, 'TX52A', 'due', '1', 5201, NULL),"
            + " (5202, 'TX52B', 'later', '1', 5201, now() + interval '1 hour')");
        Program.Call("TaxSyncService", "Run", JArray.Parse("[{Id:'s52'}]"));
        Assert.Equal("未配置发票云集成信息！", DBUtils.ExecuteScalar<string>(ctx, "SELECT FEXCUTEREMARKS FROM T_BAS_SYNINVOICEEXECUTION WHERE FBILLNO = 'TX52A' AND FEXCUTESTATUS = '1'", null));
        Assert.Equal(0L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_BAS_SYNINVOICEEXECUTION WHERE FBILLNO = 'TX52B'", 0L));
        Assert.Equal(1L, DBUtils.ExecuteScalar<long>(ctx, "SELECT COUNT(*) FROM T_BAS_TAXADMINISTRATION WHERE FID = 5201 AND FTIME > now()", 0L));
    }

    [Fact]
    public void WithTheInvoiceCloudSetUpAPlanWhoseTaxPlugInCannotBeMadeLogsTheRouteItsTypeNames()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_INVOICECLOUDCONFIG; DELETE FROM T_BAS_TAXADMINPLUGIN; DELETE FROM T_BAS_SYNINVOICEEXECUTION WHERE FBILLNO = 'TX52C';"
            + " DELETE FROM T_BAS_EXCUTECYCLE4TAX WHERE FID = 5203; DELETE FROM T_BAS_TAXADMINISTRATION WHERE FID IN (5201, 5202, 5203);"
            + " INSERT INTO T_BAS_INVOICECLOUDCONFIG (FDBID) VALUES ('" + ctx.DBId + "');"
            + " INSERT INTO T_BAS_TAXADMINPLUGIN (FID, FOBJECTTYPEID, FTAXTYPE, FSTART, FPLUGIN) VALUES ('t52p', ' ', '2', '1', 'Acme.NoSuchTaxPlugIn, Acme');"
            + " INSERT INTO T_BAS_EXCUTECYCLE4TAX (FID, FUNIT, FEXECUTETIME, FREPEATINTERVALDAY) VALUES (5203, '1', now() - interval '1 day', 1);"
            + " INSERT INTO T_BAS_TAXADMINISTRATION (FID, FBILLNO, FNAME, FTAXTYPE, FSYNCCYCLE, FTIME) VALUES (5203, 'TX52C', 'due', '2', 5203, NULL)");
        // A plan naming no bill type looks its plug-in up under the blank type the service gives it.
        Program.Call("TaxSyncService", "Run", JArray.Parse("[{Id:'s52'}]"));
        Assert.Equal("解析插件Acme.NoSuchTaxPlugIn, Acme的结果：解析插件失败",
            DBUtils.ExecuteScalar<string>(ctx, "SELECT FEXCUTEREMARKS FROM T_BAS_SYNINVOICEEXECUTION WHERE FBILLNO = 'TX52C' AND FEXCUTESTATUS = '1'", null));
    }
}

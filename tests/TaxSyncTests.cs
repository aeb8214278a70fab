using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.TaxManagement;
using Newtonsoft.Json.Linq;
using Xunit;

// The invoice-cloud sync schedule (TaxSyncService.Run) as the host runs it, on the plans, cycles and log of db/31_taxforms.sql.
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

    // An application's tax plug-in: the data of each organisation of the plan, and an empty row.
    public class TaxPlugIn : AbstractTaxManagementPlugin
    {
        public override TaxDatas GetData(GetTaxDataArgs args)
        {
            return new TaxDatas { TaxDataList = args.TaxAdministration.BisOrgTaxNumberInfos.Select(i => new TaxData { BisOrgTaxNumberInfo = i }).Concat(new TaxData[] { null }).ToList() };
        }
    }

    [Fact]
    public void WithTheInvoiceCloudSetUpAPlanSendsTheFilesItsTaxPlugInBuildsAndLogsTheRouteOfAPlugInThatCannotBeMade()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_INVOICECLOUDCONFIG; DELETE FROM T_BAS_TAXADMINPLUGIN; DELETE FROM T_BAS_SYNINVOICEEXECENTRY WHERE FID IN"
            + " (SELECT FID FROM T_BAS_SYNINVOICEEXECUTION WHERE FBILLNO = 'TX52C'); DELETE FROM T_BAS_SYNINVOICEEXECUTION WHERE FBILLNO = 'TX52C';"
            + " DELETE FROM T_BAS_EXCUTECYCLE4TAX WHERE FID = 5203; DELETE FROM T_BAS_TAXADMINISTRATION WHERE FID IN (5201, 5202, 5203);"
            + " INSERT INTO T_BAS_INVOICECLOUDCONFIG (FDBID) VALUES ('" + ctx.DBId + "');"
            + " INSERT INTO T_BAS_TAXADMINPLUGIN (FID, FOBJECTTYPEID, FTAXTYPE, FSTART, FPLUGIN) VALUES ('t52p', ' ', '2', '1', 'Acme.NoSuchTaxPlugIn, Acme');"
            + " INSERT INTO T_BAS_EXCUTECYCLE4TAX (FID, FUNIT, FEXECUTETIME, FREPEATINTERVALDAY) VALUES (5203, '1', now() - interval '1 day', 1);"
            + " INSERT INTO T_BAS_TAXADMINISTRATION (FID, FBILLNO, FNAME, FTAXTYPE, FSYNCCYCLE, FTIME) VALUES (5203, 'TX52C', 'due', '2', 5203, NULL)");
        // A plan naming no bill type looks its plug-in up under the blank type the service gives it.
        Program.Call("TaxSyncService", "Run", JArray.Parse("[{Id:'s52'}]"));
        Assert.Equal("解析插件Acme.NoSuchTaxPlugIn, Acme的结果：解析插件失败",
            DBUtils.ExecuteScalar<string>(ctx, "SELECT FEXCUTEREMARKS FROM T_BAS_SYNINVOICEEXECUTION WHERE FBILLNO = 'TX52C' AND FEXCUTESTATUS = '1'", null));

        // The application's plug-in named for the plan's type, the plan's organisation with its taxpayer, and the invoice cloud's stand-in
        // at the tests' InvoiceCloudAPIUrl: it answers a token, then takes the file.
        DBUtils.Execute(ctx, "UPDATE T_BAS_TAXADMINPLUGIN SET FPLUGIN = @P; UPDATE T_BAS_TAXADMINISTRATION SET FTIME = NULL WHERE FID = 5203;"
            + " DELETE FROM T_BAS_TAXADMINORGENTRY WHERE FID = 5203; DELETE FROM T_BAS_TAXNUMBER WHERE FID = 5203; DELETE FROM T_ORG_ORGANIZATIONS WHERE FORGID = 5203;"
            + " INSERT INTO T_ORG_ORGANIZATIONS (FORGID, FNUMBER) VALUES (5203, 'O52'); INSERT INTO T_BAS_TAXADMINORGENTRY VALUES (5203, 5203, 5203, 5203);"
            + " INSERT INTO T_BAS_TAXNUMBER VALUES (5203, 'TN52', 'taxpayer', '91350000X52', 7, 'client52', 'secret', '0123456789abcdef')",
            new SqlParam("@P", KDDbType.String, typeof(TaxPlugIn).AssemblyQualifiedName));
        var cloud = new HttpListener();
        cloud.Prefixes.Add("http://127.0.0.1:18752/");
        cloud.Start();
        var received = new List<(string, byte[])>();
        Task serve = Task.Run(() =>
        {
            for (int i = 0; i < 2; i++)
            {
                HttpListenerContext request = cloud.GetContext();
                var body = new MemoryStream();
                request.Request.InputStream.CopyTo(body);
                received.Add((request.Request.Url.PathAndQuery, body.ToArray()));
                byte[] answer = Encoding.UTF8.GetBytes(i == 0 ? "{\"errcode\":\"0000\",\"access_token\":\"t52\"}" : "{\"errcode\":\"0000\"}");
                request.Response.OutputStream.Write(answer, 0, answer.Length);
                request.Response.Close();
            }
        });
        Program.Call("TaxSyncService", "Run", JArray.Parse("[{Id:'s52'}]"));
        serve.Wait(5000);
        cloud.Stop();
        Assert.Equal("同步了2个，其中1个同步成功，1个同步失败！",
            DBUtils.ExecuteScalar<string>(ctx, "SELECT FEXCUTEREMARKS FROM T_BAS_SYNINVOICEEXECUTION WHERE FBILLNO = 'TX52C' AND FEXCUTESTATUS = '2'", null));
        Assert.Equal("5203 5203 1 同步成功！|0 0 2 插件TaxSyncTests+TaxPlugIn返回值存在空值！", DBUtils.ExecuteScalar<string>(ctx, "SELECT string_agg(e.FORGID || ' ' || e.FTAXPAYERID"
            + " || ' ' || e.FSTATUS || ' ' || e.FMESSAGE, '|' ORDER BY e.FENTRYID) FROM T_BAS_SYNINVOICEEXECENTRY e JOIN T_BAS_SYNINVOICEEXECUTION l ON l.FID = e.FID WHERE l.FBILLNO = 'TX52C' AND l.FEXCUTESTATUS = '2'", null));
        Assert.Equal("/base/oauth/token", received[0].Item1);
        Assert.Contains("\"client_id\":\"client52\"", Encoding.UTF8.GetString(received[0].Item2));
        Assert.Equal("/taxaction/collection/bill/file/upload?access_token=t52", received[1].Item1);
        // The file is the plug-in's data of the organisation, zipped and encrypted with the taxpayer's key.
        var aes = new RijndaelManaged { Key = Encoding.UTF8.GetBytes("0123456789abcdef"), Mode = CipherMode.ECB };
        byte[] zipped = aes.CreateDecryptor().TransformFinalBlock(received[1].Item2, 0, received[1].Item2.Length);
        Assert.Contains("<TaxNumber>91350000X52</TaxNumber>", new StreamReader(new GZipStream(new MemoryStream(zipped), CompressionMode.Decompress)).ReadToEnd());
    }
}

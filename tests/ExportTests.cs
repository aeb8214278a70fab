using System;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Orm.DataEntity;
using Newtonsoft.Json.Linq;
using Xunit;

// IExcelPrintService (Excel print templates) and IExportService (export-centre progress), as the host calls them.
public class ExportTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void TemplatesAreImportedReadByIdAndOverwritten()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BOS_EXCELPRINT WHERE FBILLFORMID = 'T3_BILL'");
        Assert.Equal(1, Program.Call("IExcelPrintService", "ImportExcelTemplate", new JArray("T3_BILL", "one", new byte[] { 1, 2 })));
        Assert.Equal(1, Program.Call("IExcelPrintService", "ImportExcelTemplate", new JArray("T3_BILL", "two", new byte[] { 3 })));
        string[] ids = DBUtils.ExecuteDynamicObject(ctx, "SELECT FID FROM T_BOS_EXCELPRINT WHERE FBILLFORMID = 'T3_BILL' ORDER BY FNAME").Select(o => (string)o["FID"]).ToArray();

        var both = (DynamicObjectCollection)Program.Call("IExcelPrintService", "GetExcelTemplate", new JArray { new JArray(ids) });
        Assert.Equal(new[] { "one", "two" }, both.Select(o => (string)o["FNAME"]).OrderBy(n => n));
        Assert.Equal(1, Program.Call("IExcelPrintService", "SaveExcelTemplate", new JArray(ids[0], new byte[] { 9, 9, 9 })));
        DynamicObject one = Assert.Single((DynamicObjectCollection)Program.Call("IExcelPrintService", "GetExcelTemplate", new JArray { new JArray(ids[0]) }));
        Assert.Equal(new byte[] { 9, 9, 9 }, one["FDATA"]);
        Assert.Equal(ctx.UserId, Convert.ToInt64(DBUtils.ExecuteScalar(ctx, "SELECT FMODIFYID FROM T_BOS_EXCELPRINT WHERE FID = '" + ids[0] + "'")));
        Assert.Empty((DynamicObjectCollection)Program.Call("IExcelPrintService", "GetExcelTemplate", new JArray { new JArray() }));
    }

    [Fact]
    public void ExportStatusFollowsTheSchemesRecordAndProgress()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_BPFILTERSCHEME WHERE FSCHEMEID = 'T3S'; DELETE FROM T_BAS_EXPORTRECORD WHERE FID = 3951;"
            + " INSERT INTO T_BAS_BPFILTERSCHEME (FSCHEMEID) VALUES ('T3S'); INSERT INTO T_BAS_EXPORTRECORD (FID, FOPERATIONSTATUS, FMESSAGE) VALUES (3951, 'B', 'running')");
        Assert.Equal(Tuple.Create(0L, "", 0, 0, ""), Program.Call("IExportService", "GetExportCenterStatus", new JArray("T3S")));
        Program.Call("IExportService", "RelateRecordId", new JArray("T3S", 3951L));
        Program.Call("IExportService", "SetProgressRateValue", new JArray("T3S", 40, 400));
        Assert.Equal(Tuple.Create(3951L, "B", 40, 400, "running"), Program.Call("IExportService", "GetExportCenterStatus", new JArray("T3S")));
    }

    [Fact]
    public void ExportFilesAreRecordedForTheirScheme()
    {
        DBUtils.Execute(ctx, "DELETE FROM T_BAS_EXPORTFILE WHERE FSCHEMEID = 'T23S'");
        Program.Call("IExportService", "AddExportFile", new JArray("T23S", "t23.xlsx"));
        Assert.Equal("t23.xlsx", DBUtils.ExecuteScalar<string>(ctx, "SELECT FFILENAME FROM T_BAS_EXPORTFILE WHERE FSCHEMEID = 'T23S' AND NOT FISSTORAGEK3CLOUD"));
    }
}

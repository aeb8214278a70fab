using System;
using System.Data;
using System.IO;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Report;
using Xunit;

// ISysReportService runs a report through the first enabled data-source plug-in of its form, here a Python one (tests/data/BOS_TestReport.sql).
public class SysReportTests
{
    private readonly Context ctx = Program.Start();

    [Fact]
    public void AReportsDataComesFromItsFirstEnabledPythonPlugIn()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(SysReportTests).Assembly.CodeBase).LocalPath);
        DBUtils.Execute(ctx, File.ReadAllText(Path.Combine(dir, "data", "BOS_TestReport.sql")));
        var form = ((FormMetadata)Kingdee.BOS.Contracts.ServiceFactory.GetService<Kingdee.BOS.Contracts.IMetaDataService>(ctx).Load(ctx, "BOS_TestReport", true)).BusinessInfo;
        DataTable data = new SysReportService().GetData(ctx, form, new RptParams(), true);
        Assert.Equal("py", data.Rows[0]["FNAME"]);
    }
}

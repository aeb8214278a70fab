using System;
using System.Data;
using System.IO;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Newtonsoft.Json.Linq;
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
        var data = (DataTable)Program.Call("ISysReportService", "GetData", JArray.Parse("['BOS_TestReport', {}, true]"));
        Assert.Equal("py", data.Rows[0]["FNAME"]);
    }
}

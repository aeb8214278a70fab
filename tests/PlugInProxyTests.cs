using System;
using System.IO;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.App.Core;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Host;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;
using Xunit;

// The plug-ins a form names, handed their events by the plug-in proxies: an operation's service plug-ins (OperationServicePlugInProxy) and a
// report's data-source plug-ins (SysReportServicePlugInProxy).
public class PlugInProxyTests
{
    private readonly Context ctx = Program.Start();

    public class TransactionPlugIn : AbstractOperationServicePlugIn
    {
        public static bool? Offered;

        public override void OnPrepareOperationServiceOption(OnPrepareOperationServiceEventArgs e)
        {
            Offered = e.SupportTransaction;
        }
    }

    [Fact]
    public void AnOperationsPlugInsArePreparedWithItsOptions()
    {
        string dir = Path.GetDirectoryName(new Uri(typeof(PlugInProxyTests).Assembly.CodeBase).LocalPath);
        string form = File.ReadAllText(Path.Combine(dir, "data", "BOS_TestBill.sql")).Replace("BOS_TestBill", "T22_P2")
            .Replace("<OperationName>提交</OperationName>", "<OperationName>提交</OperationName><ServicePlugins><PlugIn><Id>Tx</Id><ClassName>"
                + typeof(TransactionPlugIn).AssemblyQualifiedName + "</ClassName></PlugIn></ServicePlugins>");
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T22_P2'; DELETE FROM T_META_OBJECTTYPE_L WHERE FID = 'T22_P2';" + form);
        var info = ((FormMetadata)new MetaDataService().Load(ctx, "T22_P2", true)).BusinessInfo;
        foreach (bool ignore in new[] { true, false })
        {
            OperateOption option = OperateOption.Create();
            option.SetVariableValue("IgnoreTransaction", ignore);
            new Submit(ctx).Initialize(info, "Submit", option);
            Assert.Equal(!ignore, TransactionPlugIn.Offered);
        }
    }

    public class RowsPlugIn : Kingdee.BOS.Core.Report.PlugIn.AbstractSysReportServicePlugIn
    {
        public override System.Data.DataTable GetData(Kingdee.BOS.Core.Report.IRptParams filter)
        {
            var table = new System.Data.DataTable();
            table.Columns.Add("FNAME");
            table.Rows.Add(this.BusinessInfo.GetForm().Id);
            return table;
        }
    }

    [Fact]
    public void AReportsRowsComeFromItsFirstDataSourcePlugIn()
    {
        string plugIns = "<PlugIn><Id>Off</Id><ClassName>No.Such.PlugIn,Tests</ClassName><IsEnabled>false</IsEnabled></PlugIn><PlugIn><Id>Rows</Id><ClassName>"
            + typeof(RowsPlugIn).AssemblyQualifiedName + "</ClassName></PlugIn><PlugIn><Id>Next</Id><ClassName>No.Such.PlugIn,Tests</ClassName></PlugIn>";
        DBUtils.Execute(ctx, "DELETE FROM T_META_OBJECTTYPE WHERE FID = 'T22_Rpt'; INSERT INTO T_META_OBJECTTYPE (FID, FMODELTYPEID, FSUBSYSID, FVERSION, FMAINVERSION, FDEVTYPE, FKERNELXML) VALUES ('T22_Rpt', 500, 'BOS', '1', '1', 0,"
            + " @X)", new SqlParam("@X", KDDbType.String, "<FormMetadata><Id>T22_Rpt</Id><ModelTypeId>500</ModelTypeId><BusinessInfo><Elements><SysReportForm><Id>T22_Rpt</Id><Key>T22_Rpt</Key><ElementType>500</ElementType>"
            + "<SysReportServicePlugins>" + plugIns + "</SysReportServicePlugins></SysReportForm></Elements></BusinessInfo></FormMetadata>"));
        var info = ((FormMetadata)new MetaDataService().Load(ctx, "T22_Rpt", true)).BusinessInfo;
        var rows = new SysReportService().GetData(ctx, info, new Kingdee.BOS.Core.Report.RptParams(), false);
        Assert.Equal("T22_Rpt", rows.Rows.Cast<System.Data.DataRow>().Single()["FNAME"]);
    }
}

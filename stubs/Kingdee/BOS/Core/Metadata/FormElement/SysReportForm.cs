// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.SysReportForm: the form of a report, with the SQL it reads when it is a SQL report.
using Kingdee.BOS.Core.Report;

namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public class SysReportForm : Form
    {
        // The report's service plug-ins.
        public System.Collections.Generic.List<PlugIn> SysReportServicePlugins { get; set; } = new System.Collections.Generic.List<PlugIn>();

        public SQLDataSource SQLDataSource { get; set; }
    }
}

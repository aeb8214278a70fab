// Stand-in for the platform's Kingdee.BOS.Core.Report.ISQLReportView: the view of a SQL report.
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.Report
{
    public interface ISQLReportView : IDynamicFormView
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Report.ISysReportView: the view of a system report.
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.Report
{
    public interface ISysReportView : IDynamicFormView
    {
    }
}

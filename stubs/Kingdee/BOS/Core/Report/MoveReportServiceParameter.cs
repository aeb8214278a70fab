// Stand-in for the platform's Kingdee.BOS.Core.Report.MoveReportServiceParameter: the query of a list-and-detail (move) report.
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.Report
{
    public class MoveReportServiceParameter : ReportServiceParameter
    {
        public MoveReportServiceParameter(Context context, BusinessInfo businessInfo, string pageId, IRptParams rptFilterParams)
            : base(context, businessInfo, pageId, rptFilterParams)
        {
        }
    }
}

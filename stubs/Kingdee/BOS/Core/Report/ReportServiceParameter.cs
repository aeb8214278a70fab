// Stand-in for the platform's Kingdee.BOS.Core.Report.ReportServiceParameter: a report query as the report service gets it (context, report form, page, filter).
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.Report
{
    public class ReportServiceParameter
    {
        public ReportServiceParameter(Context context, BusinessInfo businessInfo, string pageId, IRptParams rptFilterParams)
        {
            this.Context = context;
            this.BusinessInfo = businessInfo;
            this.PageId = pageId;
            this.RptFilterParams = rptFilterParams;
        }

        public Context Context { get; set; }

        public BusinessInfo BusinessInfo { get; set; }

        // The client page the report shows in; its report instance is kept under it.
        public string PageId { get; set; }

        public IRptParams RptFilterParams { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Report.RptParams: the parameters a report is read with (form, filter, row range).
using Kingdee.BOS.Core.CommonFilter;

namespace Kingdee.BOS.Core.Report
{
    public class RptParams : IRptParams
    {
        public string FormId { get; set; }

        public int StartRow { get; set; }

        public int EndRow { get; set; }

        public FilterParameter FilterParameter { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Report.ReportHeader: the columns a report shows, as key and caption.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Report
{
    public class ReportHeader
    {
        public Dictionary<string, LocaleValue> Columns { get; set; } = new Dictionary<string, LocaleValue>();
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Report.SummaryField: a column a SQL report sums, and how.
using static Kingdee.BOS.Core.Enums.BOSEnums;

namespace Kingdee.BOS.Core.Report
{
    public class SummaryField
    {
        public string Key { get; set; }

        public LocaleValue Caption { get; set; }

        public Enu_SummaryType SummaryType { get; set; }
    }
}

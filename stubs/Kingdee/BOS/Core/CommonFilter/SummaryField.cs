// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.SummaryField: a field a filter scheme sums by.
namespace Kingdee.BOS.Core.CommonFilter
{
    public class SummaryField
    {
        public string Key { get; set; }

        public LocaleValue Caption { get; set; }
    }
}

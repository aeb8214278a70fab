// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.ColumnField: a column a filter scheme shows.
namespace Kingdee.BOS.Core.CommonFilter
{
    public class ColumnField
    {
        public string Key { get; set; }

        public int ColIndex { get; set; }
    }
}

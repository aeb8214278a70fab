// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.FilterRow: one condition of a filter: brackets, field, comparison, value, and the logic joining the next row.
namespace Kingdee.BOS.Core.CommonFilter
{
    public class FilterRow
    {
        public string LeftBracket { get; set; } = string.Empty;

        public FilterField FilterField { get; set; }

        public CompareType CompareType { get; set; }

        public string Value { get; set; }

        public string RightBracket { get; set; } = string.Empty;

        public LogicOperate Logic { get; set; }
    }
}

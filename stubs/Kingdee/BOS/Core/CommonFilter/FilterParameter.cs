// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.FilterParameter: the filter a report or list is read with.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.CommonFilter
{
    public class FilterParameter
    {
        public FilterParameter(string filterString)
        {
            this.FilterString = filterString;
        }

        public FilterParameter(string filterString, DynamicObject customFilter) : this(filterString)
        {
            this.CustomFilter = customFilter;
        }

        public string FilterString { get; set; }

        public DynamicObject CustomFilter { get; set; }

        public List<FilterEntity> SelectedEntities { get; set; }

        public List<SummaryField> SummaryRows { get; set; }

        public List<FilterRow> FilterRows { get; set; }

        public List<SortRow> SortRows { get; set; }

        public List<ColumnField> ColumnInfo { get; set; }

        // The columns rows are grouped by, comma separated.
        public string GroupbyString { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.SQLFilterParameter: the filter a SQL report is read with, one row a keyword.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.CommonFilter
{
    public class SQLFilterParameter : FilterParameter
    {
        public SQLFilterParameter()
            : base(string.Empty)
        {
        }

        public List<Kingdee.BOS.Core.Report.SummaryField> SummaryFields { get; set; }

        public List<SQLFilterRow> SQLFilterRows { get; set; } = new List<SQLFilterRow>();
    }
}

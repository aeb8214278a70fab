// Stand-in for the platform's Kingdee.BOS.Core.SqlBuilder.QueryObject: the parts of a built query and the SQL they make.
using System.Collections.Generic;
using System.Text;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.SqlBuilder
{
    public class QueryObject
    {
        public string SQLSelect { get; set; }

        public string SQLFields { get; set; }

        public string SQLFrom { get; set; }

        public string SQLWhere { get; set; }

        public string SQLGroupBy { get; set; }

        public string SQLOrderBy { get; set; }

        public bool IsDistincted { get; set; }

        public int TopRowCount { get; set; }

        public int StartRow { get; set; }

        public int Limit { get; set; }

        public DynamicObjectType DynamicObjectType { get; set; }

        public Dictionary<string, string> DicTableAlias { get; set; }

        public string ToSqlQueryString()
        {
            return this.Build(this.TopRowCount);
        }

        // One page: Limit rows after the first StartRow (counted from 0), in the ORDER BY's order.
        public string ToSplitPageSqlQueryString()
        {
            return this.Build(0) + string.Format(" OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY", this.StartRow, this.Limit);
        }

        private string Build(int top)
        {
            StringBuilder sb = new StringBuilder("SELECT ");
            if (this.IsDistincted)
            {
                sb.Append("DISTINCT ");
            }
            if (top > 0)
            {
                sb.Append("TOP ").Append(top).Append(' ');
            }
            sb.Append(this.SQLSelect).Append(" FROM ").Append(this.SQLFrom);
            if (!string.IsNullOrWhiteSpace(this.SQLWhere))
            {
                sb.Append(" WHERE ").Append(this.SQLWhere);
            }
            if (!string.IsNullOrWhiteSpace(this.SQLGroupBy))
            {
                sb.Append(" GROUP BY ").Append(this.SQLGroupBy);
            }
            if (!string.IsNullOrWhiteSpace(this.SQLOrderBy))
            {
                sb.Append(" ORDER BY ").Append(this.SQLOrderBy);
            }
            return sb.ToString();
        }
    }
}

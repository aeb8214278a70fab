// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SelectorExprItemInfo: a selected SQL expression over fields, its variables naming the fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Kingdee.BOS.Core.Metadata.QueryElement;

namespace Kingdee.BOS.Core.Metadata
{
    public class SelectorExprItemInfo : SelectorItemInfo
    {
        public SelectorExprItemInfo(string expression)
            : base(expression)
        {
        }

        // The expression's variables and the field each stands for.
        public Dictionary<string, SelectorItemInfo> SqlFieldVariable { get; set; } = new Dictionary<string, SelectorItemInfo>(StringComparer.OrdinalIgnoreCase);

        public Type PropertyType { get; set; } = typeof(string);

        // The expression with each variable replaced by its field's column.
        public string GetSelectString(QueryInfo queryInfo)
        {
            string sql = this.Key;
            foreach (KeyValuePair<string, SelectorItemInfo> variable in this.SqlFieldVariable.OrderByDescending(v => v.Key.Length))
            {
                SelectorDialectItemInfo dialect = variable.Value as SelectorDialectItemInfo;
                SelectField field = dialect == null ? queryInfo.GetSelectField(variable.Value.GetSelectFieldKey()) : null;
                string column = dialect != null ? dialect.GetSelectString() : field == null ? variable.Value.Key : field.FullFieldName;
                sql = Regex.Replace(sql, @"(?<![\w.])" + Regex.Escape(variable.Key) + @"(?![\w.])", column.Replace("$", "$$"), RegexOptions.IgnoreCase);
            }
            return sql;
        }
    }
}

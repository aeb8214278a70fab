// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.FilterSqlBuilder: turns a filter's rows into a condition on the query's field keys, or into its readable form.
using System;
using System.Globalization;
using System.Text;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.CommonFilter
{
    public class FilterSqlBuilder
    {
        public FilterSqlBuilder(Context ctx, DateTime? now)
        {
            this.Context = ctx;
            this.Now = now;
        }

        public Context Context { get; private set; }

        public DateTime? Now { get; private set; }

        // A row with no value (when blank values are ignored) holds: 1 = 1.
        public string BuildFilterSQL(FilterObject filterObject, bool returnSQL, bool ignoreBlankValue = false)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < filterObject.FilterRows.Count; i++)
            {
                FilterRow row = filterObject.FilterRows[i];
                if (i > 0)
                {
                    sb.Append(filterObject.FilterRows[i - 1].Logic == LogicOperate.OR ? " OR " : " AND ");
                }
                sb.Append(row.LeftBracket).Append(' ').Append(returnSQL ? this.Condition(row, ignoreBlankValue) : this.Description(row)).Append(' ').Append(row.RightBracket);
            }
            return sb.ToString().Trim();
        }

        private string Condition(FilterRow row, bool ignoreBlankValue)
        {
            CompareType compare = row.CompareType;
            string field = row.FilterField.FieldName;
            string op = compare == null || string.IsNullOrWhiteSpace(compare.Operate) ? "=" : compare.Operate.Trim();
            if (compare != null && !compare.NeedInput)
            {
                return field + " " + op;
            }
            string value = row.Value ?? string.Empty;
            if (ignoreBlankValue && string.IsNullOrWhiteSpace(value))
            {
                return "1 = 1";
            }
            if (compare != null && !string.IsNullOrEmpty(compare.Value) && compare.Value.Contains("{0}"))
            {
                value = string.Format(compare.Value, value);
            }
            decimal number;
            bool numeric = IsNumeric(row.FilterField.FieldType) && decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out number);
            return field + " " + op + " " + (numeric ? value : "'" + value.Replace("'", "''") + "'");
        }

        private string Description(FilterRow row)
        {
            string caption = row.FilterField.Caption == null || string.IsNullOrEmpty(row.FilterField.Caption.ToString()) ? row.FilterField.FieldName : row.FilterField.Caption.ToString();
            string compare = row.CompareType == null ? "=" : row.CompareType.Name ?? row.CompareType.Operate;
            return row.CompareType != null && !row.CompareType.NeedInput ? caption + " " + compare : caption + " " + compare + " " + row.Value;
        }

        private static bool IsNumeric(SqlStorageType type)
        {
            switch (type)
            {
                case SqlStorageType.SqlTinyInt:
                case SqlStorageType.SqlSmallInt:
                case SqlStorageType.SqlInt:
                case SqlStorageType.SqlBigInt:
                case SqlStorageType.SqlMoney:
                case SqlStorageType.SqlFloat:
                case SqlStorageType.SqlDecimal:
                case SqlStorageType.SqlNumeric:
                    return true;
                default:
                    return false;
            }
        }
    }
}

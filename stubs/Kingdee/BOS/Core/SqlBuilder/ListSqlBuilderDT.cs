// Stand-in for the platform's Kingdee.BOS.Core.SqlBuilder.ListSqlBuilderDT: builds the SQL that reads the asked fields of a form's query
// (head table joined with its entry tables, filtered by the filter written with field keys) and the type of the rows it reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.SqlBuilder
{
    public class ListSqlBuilderDT
    {
        private List<SelectField> _fields;

        private DynamicObjectType _type;

        public ListSqlBuilderDT(Context ctx, QueryInfo queryInfo, SqlBuilderParameter parameter, string tableName)
        {
            this.Context = ctx;
            this.QueryInfo = queryInfo;
            this.Parameter = parameter ?? new SqlBuilderParameter();
        }

        public Context Context { get; private set; }

        public QueryInfo QueryInfo { get; private set; }

        public SqlBuilderParameter Parameter { get; private set; }

        // The type of the rows the SQL reads: one property a selected field, named as its column.
        public DynamicObjectType DynamicObjectType
        {
            get
            {
                if (this._type == null)
                {
                    this._type = new DynamicObjectType("ListSqlBuilderDT");
                    foreach (SelectField selectField in this.GetFields())
                    {
                        this._type.RegisterSimpleProperty(selectField.FieldName, selectField.PropertyType ?? typeof(object));
                    }
                }
                return this._type;
            }
        }

        public string BuildSqlForQuery()
        {
            List<SelectField> fields = this.GetFields();
            EntityTable head = this.QueryInfo.EntityTables.FirstOrDefault();
            if (head == null || fields.Count == 0)
            {
                throw new InvalidOperationException("The query has no table or no field to read.");
            }
            string headPk = this.QueryInfo.Businessinfo.GetForm().PkFieldName;
            StringBuilder sql = new StringBuilder("SELECT ");
            // Aliases unquoted, so that SQL over this query names its columns without regard to case, as SQL Server does (BusinessChartService's totals).
            sql.Append(string.Join(", ", fields.Select(f => string.Format("{0} AS {1}", f.FullFieldName, f.FieldName))));
            sql.AppendFormat(" FROM {0} {1}", head.TableName, head.TableNameAs);
            // Entry tables hold the head's key in the column of the same name.
            foreach (EntityTable table in fields.Select(f => f.EntityTable).Where(t => t != null && t != head).Distinct())
            {
                sql.AppendFormat(" LEFT JOIN {0} {1} ON {1}.{2} = {3}.{2}", table.TableName, table.TableNameAs, headPk, head.TableNameAs);
            }
            string filter = this.ReplaceKeys(this.Parameter.FilterClauseWihtKey);
            string dataRule = this.ReplaceKeys(this.Parameter.DataRuleFilterString);
            string where = string.Join(" AND ", new[] { filter, dataRule }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => "(" + s + ")"));
            if (where.Length > 0)
            {
                sql.Append(" WHERE ").Append(where);
            }
            return sql.ToString();
        }

        // The selected fields the query knows, each once; all the query's fields when none is asked.
        private List<SelectField> GetFields()
        {
            if (this._fields == null)
            {
                List<string> keys = this.Parameter.SelectedFieldKeys ?? new List<string>();
                IEnumerable<SelectField> fields = keys.Count == 0 ? this.QueryInfo.SelectFields : keys.Select(k => this.QueryInfo.GetSelectField(k)).Where(f => f != null);
                this._fields = fields.GroupBy(f => f.FieldName, StringComparer.OrdinalIgnoreCase).Select(g => g.First()).ToList();
            }
            return this._fields;
        }

        // A filter written with field keys, its keys replaced by the fields' columns.
        private string ReplaceKeys(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                return filter;
            }
            foreach (SelectField field in this.QueryInfo.SelectFields.Where(f => !string.IsNullOrEmpty(f.Key)).OrderByDescending(f => f.Key.Length))
            {
                filter = Regex.Replace(filter, @"(?<![\w.])" + Regex.Escape(field.Key) + @"(?![\w.])", field.FullFieldName, RegexOptions.IgnoreCase);
            }
            return filter;
        }
    }
}

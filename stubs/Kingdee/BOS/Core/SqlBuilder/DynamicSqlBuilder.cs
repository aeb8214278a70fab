// Stand-in for the platform's Kingdee.BOS.Core.SqlBuilder.DynamicSqlBuilder: builds SELECT … FROM the query's entity tables (joined on the form's key),
// WHERE the filter and ORDER BY the order, its field keys replaced by the fields' columns; subclasses build the parts their own way.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.QueryElement;

namespace Kingdee.BOS.Core.SqlBuilder
{
    public class DynamicSqlBuilder
    {
        // The key column the rows are told apart by ("t0.FID"), and its name.
        protected string pkFullname;

        protected string _pkname;

        private readonly List<SelectorItemInfo> _selector;

        public DynamicSqlBuilder(Context context, QueryInfo queryInfo)
        {
            this.Context = context;
            this.QueryInfo = queryInfo;
            this.SqlParams = new List<SqlParam>();
            this.ExtJoinTables = new List<ExtJoinTableDescription>();
            this.IsolationOrgList = new List<long>();
            this.UsedFieldKeys = new List<string>();
            this.SelectFieldKeys = new List<string>();
            this.SelectTables = new List<EntityTable>();
            this.DicTableAlias = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            this._selector = new List<SelectorItemInfo>();
        }

        // Reads the selected fields of the rows the filter (written with field keys) keeps; tableName names a field or entity whose table is joined too.
        public DynamicSqlBuilder(Context context, QueryInfo queryInfo, string where, string tableName, List<SelectorItemInfo> selector)
            : this(context, queryInfo)
        {
            this._selector = selector ?? new List<SelectorItemInfo>();
            if (!string.IsNullOrWhiteSpace(tableName))
            {
                SelectField field = queryInfo.GetSelectField(tableName);
                this.AddSelectTable(field != null ? field.EntityTable : queryInfo.GetEntityTable(tableName));
            }
            this.FilterClauseString = this.GetRealExpress(where);
        }

        protected Context Context { get; private set; }

        protected QueryInfo QueryInfo { get; private set; }

        public string SQLSelect { get; protected set; }

        public string SQLFields { get; protected set; }

        public string SQLFrom { get; protected set; }

        // Conditions written with columns, the filter with field keys replaced, and the data rule.
        public string WhereConditionString { get; set; }

        public string FilterClauseString { get; set; }

        public string DataRuleFilterString { get; set; }

        public string OrderByClauseString { get; set; }

        public List<SqlParam> SqlParams { get; set; }

        public List<ExtJoinTableDescription> ExtJoinTables { get; set; }

        // Tables read from other sources: table name -> the table or SQL read in its place.
        public Dictionary<string, string> ReplaceTables { get; set; }

        public long IsolationOrgId { get; set; }

        public List<long> IsolationOrgList { get; set; }

        public bool ExpParselimit { get; set; }

        public bool BuildBDSqlFromLimit { get; set; }

        public List<string> UsedFieldKeys { get; protected set; }

        protected List<string> SelectFieldKeys { get; set; }

        // The tables the query reads, the head or first entity table first.
        protected List<EntityTable> SelectTables { get; set; }

        // Table alias -> table name.
        protected Dictionary<string, string> DicTableAlias { get; set; }

        public string BuildSqlForQuery()
        {
            this.BuildSQLSelect();
            this.BuildSQLFROM();
            StringBuilder sql = new StringBuilder("SELECT ").Append(this.SQLSelect).Append(" FROM ").Append(this.SQLFrom);
            string where = string.Join(" AND ", new[] { this.WhereConditionString, this.FilterClauseString, this.DataRuleFilterString, this.BuildOrgFilter() }
                .Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => "(" + s + ")"));
            if (where.Length > 0)
            {
                sql.Append(" WHERE ").Append(where);
            }
            if (!string.IsNullOrWhiteSpace(this.OrderByClauseString))
            {
                sql.Append(" ORDER BY ").Append(this.OrderByClauseString);
            }
            return sql.ToString();
        }

        // The expression with each field key (outside quoted text) replaced by its column; the fields' tables join the query.
        // The column of an id set (StringUtils.GetSqlWithCardinality's "unnest(@p) b(FID)") is no field key, nor is a name inside a subquery ("FID in (select FID from T)"),
        // which SQL reads as the subquery's own column.
        public string GetRealExpress(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression))
            {
                return expression;
            }
            int depth = 0;
            int subquery = 0;
            return Regex.Replace(expression, @"'[^']*'|(?<sub>\((?=\s*SELECT\b))|\(|\)|(?<name>(?<![\w.@#$])(?<!unnest\(@\w+\) b\()[A-Za-z_][\w.]*)", m =>
            {
                if (m.Groups["sub"].Success && subquery == 0)
                {
                    subquery = depth + 1;
                }
                if (m.Value == "(")
                {
                    depth++;
                }
                else if (m.Value == ")" && depth-- == subquery)
                {
                    subquery = 0;
                }
                return m.Groups["name"].Success && subquery == 0 ? this.ToColumn(m.Value) : m.Value;
            }, RegexOptions.IgnoreCase);
        }

        public string GetRealOrderBy(string orderBy)
        {
            return this.GetRealExpress(orderBy);
        }

        protected virtual void BuildSQLSelect()
        {
            List<string> columns = new List<string>();
            List<string> names = new List<string>();
            foreach (SelectorItemInfo item in this._selector)
            {
                string key = item.GetSelectFieldKey();
                string name = item.PropertyName.Replace('.', '_');
                columns.Add(this.ToColumn(key) + " AS " + name);
                names.Add(name);
                this.SelectFieldKeys.Add(key);
            }
            this.SQLSelect = string.Join(",", columns);
            this.SQLFields = string.Join(",", names);
        }

        protected virtual void BuildSQLFROM()
        {
            if (this.SelectTables.Count == 0 && this.QueryInfo.EntityTables.Count > 0)
            {
                this.SelectTables.Add(this.QueryInfo.EntityTables[0]);
            }
            this.SelectTables.Where(t => t.Owner != null).ToList().ForEach(t => this.AddSelectTable(t.Owner));
            List<EntityTable> tables = this.SelectTables.OrderBy(t => t.Seq).ToList();
            EntityTable first = tables[0];
            StringBuilder sqlFrom = new StringBuilder();
            sqlFrom.Append(this.GetTableName(first.TableName)).Append(' ').Append(first.TableNameAs);
            this.DicTableAlias[first.TableNameAs] = first.TableName;
            if (string.IsNullOrEmpty(this.pkFullname))
            {
                this.pkFullname = string.IsNullOrEmpty(first.EntryPkFieldName) ? first.PkFullFieldName : first.EntryPkFullFieldName;
                this._pkname = string.IsNullOrEmpty(first.EntryPkFieldName) ? first.PkFieldName : first.EntryPkFieldName;
            }
            foreach (ExtJoinTableDescription ext in this.ExtJoinTables.Where(e => e.JoinFirst))
            {
                this.JoinExtTable(sqlFrom, ext);
            }
            for (int i = 1; i < tables.Count; i++)
            {
                this.JoinTable(sqlFrom, tables[i], first);
            }
            this.BuildBaseFieldSQLFROM(sqlFrom);
            this.SQLFrom = sqlFrom.ToString();
        }

        // Joins an entity table to another of the form: every table of a form holds the form's key.
        // A language table joins its entity's rows in the context's locale.
        protected void JoinTable(StringBuilder sqlFrom, EntityTable table, EntityTable left)
        {
            sqlFrom.Append(this.GetJoinString(table.TableName)).Append(this.GetTableName(table.TableName)).Append(' ').Append(table.TableNameAs)
                .Append(" ON ").Append(table.PkFullFieldName).Append(" = ").Append(table.Owner == null ? left.PkFullFieldName : table.Owner.TableNameAs + "." + table.PkFieldName);
            if (table.Owner != null)
            {
                sqlFrom.Append(" AND ").Append(table.TableNameAs).Append(".FLOCALEID = ").Append(this.Context.UserLocale.LCID);
            }
            this.DicTableAlias[table.TableNameAs] = table.TableName;
        }

        // The joins beside the entity tables: the extra tables the caller asked for.
        protected void BuildBaseFieldSQLFROM(StringBuilder sqlFrom)
        {
            foreach (ExtJoinTableDescription ext in this.ExtJoinTables.Where(e => !e.JoinFirst))
            {
                this.JoinExtTable(sqlFrom, ext);
            }
        }

        protected virtual string GetJoinString(string tableName)
        {
            return " LEFT JOIN ";
        }

        // The isolation organisations' condition on the query's isolation field, its ids bound as parameters.
        public string BuildOrgFilter()
        {
            SelectField orgField = this.QueryInfo.IsolationOrgField;
            List<long> ids = this.IsolationOrgId != 0 ? new List<long> { this.IsolationOrgId } : (this.IsolationOrgList ?? new List<long>()).Where(id => id != 0).Distinct().ToList();
            if (orgField == null || ids.Count == 0)
            {
                return string.Empty;
            }
            this.AddSelectTable(orgField.EntityTable);
            List<string> names = new List<string>();
            foreach (long id in ids)
            {
                string name = "@IsolationOrgId" + this.SqlParams.Count;
                this.SqlParams.Add(new SqlParam(name, KDDbType.Int64, id));
                names.Add(name);
            }
            return orgField.FullFieldName + " IN (" + string.Join(",", names) + ")";
        }

        // A base-data property as one organisation sees it: read from the property's own column.
        protected SelectField BuildOrgSelectField(SelectorOrgItemInfo item)
        {
            return this.CopySelectField(this.QueryInfo.GetSelectField(item.Key), item.GetSelectFieldKey());
        }

        // A property of a referenced object, when the query holds its column.
        protected SelectField BuildRefSelectField(SelectorRefItemInfo item, string key)
        {
            return this.CopySelectField(this.QueryInfo.GetSelectField(item.Key), key);
        }

        protected virtual BusinessInfo LoadRefBusinessInfo(string refFormId)
        {
            throw new NotSupportedException("stand-in: DynamicSqlBuilder.LoadRefBusinessInfo");
        }

        private SelectField CopySelectField(SelectField field, string key)
        {
            if (field == null)
            {
                return null;
            }
            this.AddSelectTable(field.EntityTable);
            return new SelectField
            {
                Key = key,
                FieldName = field.FieldName,
                FullFieldName = field.FullFieldName,
                FieldType = field.FieldType,
                PropertyType = field.PropertyType,
                EntityTable = field.EntityTable,
                Field = field.Field,
                Caption = field.Caption,
                Visible = field.Visible
            };
        }

        private void JoinExtTable(StringBuilder sqlFrom, ExtJoinTableDescription ext)
        {
            string join = ext.JoinOption == QueryBuilderParemeter.JoinOption.Inner ? " INNER JOIN "
                : ext.JoinOption == QueryBuilderParemeter.JoinOption.RightJoin ? " RIGHT JOIN " : " LEFT JOIN ";
            sqlFrom.Append(join).Append(this.GetTableName(ext.TableName)).Append(' ').Append(ext.TableNameAs)
                .Append(" ON ").Append(ext.TableNameAs).Append('.').Append(ext.FieldName).Append(" = ").Append(this.ToColumn(ext.ScourceKey));
            if (!string.IsNullOrWhiteSpace(ext.FilterClauseWihtKey))
            {
                sqlFrom.Append(" AND (").Append(this.GetRealExpress(ext.FilterClauseWihtKey)).Append(')');
            }
            this.DicTableAlias[ext.TableNameAs] = ext.TableName;
        }

        private string GetTableName(string tableName)
        {
            string replaced;
            return this.ReplaceTables != null && tableName != null && this.ReplaceTables.TryGetValue(tableName, out replaced) ? replaced : tableName;
        }

        private void AddSelectTable(EntityTable table)
        {
            if (table != null && !this.SelectTables.Contains(table))
            {
                this.SelectTables.Add(table);
            }
        }

        // A field key's column ("FBillNo" -> "t0.FBillNo"); the form's or an entry's key column by its name; anything else as it is.
        private string ToColumn(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return key;
            }
            SelectField field = this.QueryInfo.GetSelectField(key);
            if (field != null)
            {
                if (!this.UsedFieldKeys.Contains(field.Key))
                {
                    this.UsedFieldKeys.Add(field.Key);
                }
                this.AddSelectTable(field.EntityTable);
                return field.FullFieldName;
            }
            EntityTable entry = this.QueryInfo.EntityTables.FirstOrDefault(t => string.Equals(t.EntryPkFieldName, key, StringComparison.OrdinalIgnoreCase));
            if (entry != null)
            {
                this.AddSelectTable(entry);
                return entry.EntryPkFullFieldName;
            }
            EntityTable head = this.QueryInfo.EntityTables.FirstOrDefault();
            if (head != null && string.Equals(head.PkFieldName, key, StringComparison.OrdinalIgnoreCase))
            {
                EntityTable table = this.SelectTables.OrderBy(t => t.Seq).FirstOrDefault() ?? head;
                this.AddSelectTable(table);
                return table.PkFullFieldName;
            }
            // A column of the object a base-data field refers to ("FCreatorId.FForbidStatus"): its look-up table joins on the field's column.
            int dot = key.IndexOf('.');
            SelectField refField = dot > 0 ? this.QueryInfo.GetSelectField(key.Substring(0, dot)) : null;
            LookUpObject lookUp = refField == null ? null : (refField.Field as Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField)?.LookUpObject;
            if (lookUp != null && !string.IsNullOrEmpty(lookUp.TableName))
            {
                string alias = "r_" + refField.Key;
                if (!this.ExtJoinTables.Any(e => e.TableNameAs == alias))
                {
                    this.ExtJoinTables.Add(new ExtJoinTableDescription { TableName = lookUp.TableName, TableNameAs = alias, FieldName = lookUp.PkFieldName, ScourceKey = refField.Key, JoinOption = QueryBuilderParemeter.JoinOption.LeftJoin });
                }
                return alias + "." + key.Substring(dot + 1);
            }
            return key;
        }
    }
}

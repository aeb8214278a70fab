/*
 * Builds the FROM and SELECT parts of a report query from a query scheme, turning combo and status
 * columns into readable text through extra joins. BuildSQLSelect walks the selected items and, for
 * each enum or bill-status column, records a table alias and its join condition in one of two
 * dictionaries. BuildSQLFROM later turns those records into LEFT JOINs. So the select part must be
 * built first, or the joins its aliases refer to will be missing.
 */
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Metadata.StatusElement;
using Kingdee.BOS.Core.SqlBuilder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS;

namespace Kingdee.BOS.App.Core.Query
{
    /// <summary>
    /// 调用QueryBuilder用已知的查询方案（QueryInfo）生成查询SQL
    /// 实现特殊要求下的查询
    /// </summary>
    [Obsolete("拼Sql方式处理不了像[多选下拉列表]等，改用FomatValue方式")]
    public class WNReportQueryBuilder : QueryBuilder
    {
        /// <summary>
        /// 枚举类型的别名
        /// </summary>
        private Dictionary<string, string> _FormEnumAlises = new Dictionary<string, string>();

        /// <summary>
        /// 单据状态的别名
        /// </summary>
        private Dictionary<string, string> _BillStatusAlises = new Dictionary<string, string>();

        /// <summary>
        /// 统一查询报表SQL生成器
        /// </summary>
        /// <param name="context">BOS上下文</param>
        /// <param name="queryInfo">报表方案信息</param>
        /// <param name="para">查询生成SQL参数</param>
        public WNReportQueryBuilder(Context context, QueryInfo queryInfo, QueryBuilderParemeter para)
            : base(context, queryInfo, para)
        {
        }

        /// <summary>
        /// 构建SQL From
        /// </summary>
        protected override void BuildSQLFROM()
        {
            StringBuilder sqlFrom = new StringBuilder();

            // With no selected tables, the method returns before base.SQLFrom is assigned.
            if (SelectTables.Count == 0)
            {
                return;
            }

            // Tables are sorted by Seq, and the first becomes the root table. The loop joins every
            // later table against this same root, because entityTableLeft is never reassigned.
            List<EntityTable> entityTables = SelectTables.OrderBy(p => p.Seq).ToList();
            EntityTable et = entityTables[0];
            sqlFrom.Append(et.TableName).Append(" ").Append(et.TableNameAs);
            EntityTable entityTableLeft = et;

            // An entry-level primary key takes precedence over the header key when the root table
            // has one.
            pkFullname = string.IsNullOrWhiteSpace(et.EntryPkFullFieldName) ? et.PkFullFieldName : et.EntryPkFullFieldName;
            _pkname = string.IsNullOrWhiteSpace(et.EntryPkFieldName) ? et.PkFieldName : et.EntryPkFieldName;
            // Starts at 1 because index 0 is already the root in the FROM text.
            for (int i = 1; i < entityTables.Count; i++)
            {
                EntityTable tbChild = entityTables[i];
                JoinTable(sqlFrom, tbChild, entityTableLeft);
            }

            // 构建基础资料SQL
            BuildBaseFieldSQLFROM(sqlFrom);

            // 构建单据状态SQL
            foreach (var billStatus in this._BillStatusAlises)
            {
                // Each stored value is a complete LEFT JOIN clause built in BuildSQLSelect, so it
                // is appended as is.
                var statusSql = billStatus.Value;
                sqlFrom.AppendLine(statusSql);
            }

            // 构建枚举属性SQL
            foreach (var enumVal in this._FormEnumAlises)
            {
                var enumAlias = enumVal.Key;
                var enumLocalAlias = $"{enumVal.Key}_L";
                var enumFilter = enumVal.Value;
                // The first join finds the enum item by enum id and stored value. The second join
                // adds the caption row for the current user's LCID, and the select list reads
                // FCaption from that second alias.
                sqlFrom.AppendLine(" LEFT JOIN  T_META_FORMENUMITEM " + enumAlias + " ON  (" + enumFilter + ")");
                sqlFrom.AppendLine(" LEFT JOIN  T_META_FORMENUMITEM_L " + enumLocalAlias + " ON  " + string.Format("({0}.fenumid={1}.fenumid and {2}.flocaleid={3}) ", enumLocalAlias, enumAlias, enumLocalAlias, Context.UserLocale.LCID));
            }

            base.SQLFrom = sqlFrom.ToString();
        }

        /// <summary>
        /// 构建SQL Select
        /// </summary>
        protected override void BuildSQLSelect()
        {
            // 删除之前构建的枚举别名
            _FormEnumAlises.Clear();

            StringBuilder sqlSelect = new StringBuilder();
            StringBuilder sqlFileds = new StringBuilder();
            var selectItems = Para.SelectItems;
            foreach (var item in selectItems)
            {
                var fullFieldName = item.GetSelectFieldKey();
                var field = QueryInfo.Businessinfo.GetField(fullFieldName);
                var selectField = QueryInfo.GetSelectField(fullFieldName);
                if (field is ComboField)
                {
                    // 从静态枚举关系表取数据
                    var enumType = (field as ComboField).EnumType;
                    // A bill-status field is handled this way only when it defines status items.
                    // Otherwise it falls through to the enum check, and a combo field with no
                    // EnumType emits no column at all.
                    if (field is BillStatusField && (field as BillStatusField).StatusItems.Count > 0)
                    {
                        // 单据状态特殊处理
                        var billstatusField = field as BillStatusField;
                        var valuesql = new StringBuilder();
                        foreach (StatusItem statusItem in billstatusField.StatusItems)
                        {
                            if (valuesql.Length > 0)
                            {
                                valuesql.Append(" Union ");
                            }
                            // Each status item becomes a one-row literal SELECT, with single
                            // quotes doubled. The UNION of these rows acts as an inline lookup
                            // table of value and name.
                            valuesql.Append(" SELECT ").Append("'").Append(Convert.ToString(statusItem.StatusValue).Replace("'", "''")).Append("' As StatusValue,'").Append(statusItem.StatusName.ToString().Replace("'", "''")).Append("' As StatusName ");
                        }
                        var fieldKey = RegisterProperty(item);
                        // The alias is numbered from the current dictionary count, so the first
                        // status column is tBS0 and the second tBS1. This keeps keys unique as
                        // long as entries are only added.
                        var alias = $"tBS{_BillStatusAlises.Count}";
                        string fileter2 = $" LEFT JOIN ({valuesql.ToString()}) {alias} ON {alias}.StatusValue = {field.Entity.TableAlias}.{fullFieldName} ";
                        _BillStatusAlises.Add(alias, fileter2);
                        sqlSelect.Append($" {alias}.StatusName As {fieldKey} ").Append(",");
                        sqlFileds.Append(fieldKey).Append(",");
                    }
                    else if (!string.IsNullOrEmpty(enumType))
                    {
                        var fieldKey = RegisterProperty(item);
                        // Follows the same count-based naming, giving tFMI0 with its caption alias
                        // tFMI0_L, then tFMI1. The clear at the top restarts the numbering on
                        // every build.
                        var alias = $"tFMI{_FormEnumAlises.Count}";
                        var aliasLocal = $"{alias}_L";
                        // Only the join condition is stored here; BuildSQLFROM wraps it into the
                        // actual join clauses.
                        string fileter2 = $" {alias}.FID='{enumType.Replace("'", "''")}' and {alias}.FValue = {field.Entity.TableAlias}.{fullFieldName} ";
                        _FormEnumAlises.Add(alias, fileter2);
                        sqlSelect.Append($" {aliasLocal}.FCaption As {fieldKey} ").Append(",");
                        sqlFileds.Append(fieldKey).Append(",");
                    }
                }
                else if (selectField != null)
                {
                    var fieldKey = RegisterProperty(item);
                    // Ordinary fields use their scheme expression without its own alias and are
                    // renamed to the registered key.
                    sqlSelect.Append(selectField.GetSelectFieldNameNoAs()).Append(" AS ").Append(fieldKey).Append(",");
                    sqlFileds.Append(fieldKey).Append(",");
                }
            }

            // Both builders gain an entry together, each ending in a comma, so one check covers
            // trimming the trailing comma from both.
            if (sqlSelect.Length > 0)
            {
                sqlSelect.Remove(sqlSelect.Length - 1, 1);
                sqlFileds.Remove(sqlFileds.Length - 1, 1);
            }

            base.SQLSelect = sqlSelect.ToString();
            base.SQLFields = sqlFileds.ToString();
        }
    }
}

/*
 * Turns the rows a user selected in a source list into the restriction the conversion query needs,
 * choosing entry-level or bill-level keys and writing them as SQL literals. Do builds an IN or
 * equality clause and lets plugins step in through the OnInSelectedRow event. It then either ANDs
 * a clause onto QueryBuilderParemeter.FilterClauseWihtKey or adds a join to a split-string
 * subquery fed by the @PKValue parameter. It reads SelectedRows, Configuration and Option, and
 * writes SqlParamPKValues, SelectedConvertBillCount, SelectedByBill and one FilterDescList entry.
 * QueryBuilderParemeter and FilterDescList must already exist, because Do adds to them rather than
 * creating them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using System.Data;
using System.Globalization;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicy
{
    /// <summary>
    /// 创建待转换行过滤条件
    /// </summary>
    public sealed class InSelectedRowAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        /// <summary>
        /// 执行转换时用户上下文
        /// </summary>
        [InputProperty]
        public Context Context { get; set; }

        /// <summary>
        /// 源单业务对象
        /// </summary>
        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }

        /// <summary>
        /// 业务参数
        /// </summary>
        [InputProperty]
        public OperateOption Option { get; set; }

        /// <summary>
        /// 待转换的元素集合对象标识
        /// </summary>
        [InputProperty]
        public IEnumerable<ListSelectedRow> SelectedRows { get; set; }

        /// <summary>
        /// 数据查询参数对象
        /// </summary>
        [InputProperty]
        [OutputProperty]
        public QueryBuilderParemeter QueryBuilderParemeter { get; set; }

        /// <summary>
        /// Gets one description per call to Do, made of a localized prefix followed by the clause
        /// that ended up in effect.
        /// </summary>
        [InputProperty]
        [OutputProperty]
        public List<FilterDescription> FilterDescList { get; set; }

        [InputProperty]
        public ConvertPlugInProxy EventProxy { get; set; }

        /// <summary>
        /// Assigned only when a plugin supplies its own parameter or when more than 100 ids take
        /// the join path; on other paths Do does not assign it.
        /// </summary>
        [OutputProperty]
        public SqlParam SqlParamPKValues { get; set; }

        /// <summary>
        /// Counts the ids gathered, duplicates included; in entry mode, rows with an empty entry
        /// key are not counted.
        /// </summary>
        [OutputProperty]
        public int SelectedConvertBillCount { get; set; }

        /// <summary>
        /// True when the filter is on the bill header key, false when it is on entry keys.
        /// </summary>
        [OutputProperty]
        public bool SelectedByBill { get; set; }

        [InputProperty]
        public bool AfterFilterByFlow { get; set; }

        /// <summary>
        /// 执行
        /// </summary>
        public override void Do()
        {

            string field = String.Empty, values = String.Empty;
            string[] selectedIds;
            // Becomes fixed-length string when the form key is a string; it types the @PKValue
            // parameter on the large-selection path.
            KDDbType kDDbType = KDDbType.StringN;

            //判断选择的是分录还是单据
            if (IsGetRowByEntryId())
            {
                Entity entryEntity = SourceBusinessInfo.GetEntryEntity(Configuration.SourceEntryKey);
                field = entryEntity.Key + "_" + entryEntity.EntryPkFieldName;
                // Rows without an entry key are dropped, so selectedIds can be shorter than
                // SelectedRows.
                selectedIds = SelectedRows.Where(p => !string.IsNullOrEmpty(p.EntryPrimaryKeyValue)).Select(p => p.EntryPrimaryKeyValue).ToArray();
                if (entryEntity.PkFieldType == typeof(string))
                {
                    // String keys are wrapped in single quotes with embedded quotes doubled, e.g.
                    // ids A1 and O'K give 'A1','O''K'.
                    values = String.Join(",", selectedIds.ToList().ConvertAll<string>(p => string.Format("'{0}'", p.ToString().Replace("'", "''"))).ToArray());
                }
                else
                {
                    // Numeric keys are parsed and rewritten, so a non-numeric id stops the
                    // conversion with an exception instead of reaching the SQL text.
                    values = JoinNumericIds(selectedIds);
                }
                SelectedByBill = false;
            }
            else
            {
                // Bill mode keeps every row's header key, so a bill selected through several entry
                // rows appears once per row here.
                field = SourceBusinessInfo.GetForm().PkFieldName;
                selectedIds = SelectedRows.Select(p => p.PrimaryKeyValue).ToArray();

                if (SourceBusinessInfo.GetForm().PkFieldType == EnumPkFieldType.String)
                {
                    values = String.Join(",", selectedIds.ToList().ConvertAll<string>(p => string.Format("'{0}'", p.ToString().Replace("'", "''"))).ToArray());
                }
                else
                {
                    values = JoinNumericIds(selectedIds);
                }
                SelectedByBill = true;
            }

            //增加执行转换单据数
            int selectedConvertBillCount = selectedIds.Count();
            SelectedConvertBillCount = selectedConvertBillCount;
            // Subquery that splits the comma-separated @PKValue parameter into FId rows. The
            // cardinality hint carries the id count, and the split mode argument is 1 for numeric
            // keys and 2 for string keys, chosen from the form key type in both modes.
            string virtualTable = string.Format(@"( select /*+ cardinality(b {0})*/ FId  from table(fn_StrSplit(@PKValue,',',1)) b )", selectedConvertBillCount);
            if (SourceBusinessInfo.GetForm().PkFieldType == EnumPkFieldType.String)
            {
                kDDbType = KDDbType.StringFixedLength;
                virtualTable = string.Format(@" ( select /*+ cardinality(b {0})*/ FId  from table(fn_StrSplit(@PKValue,',',2)) b ) ", selectedConvertBillCount);
            }
            // Worked example: field FID with ids 1001 and 1002 gives " FID IN (1001,1002)".
            string filterClauseWihtKey = String.Format(" {0} IN ({1})", field, values);

            string sVal = filterClauseWihtKey;
            // A single id uses equality instead, e.g. " FID = 1001"; this form is used only on the
            // default path below, while the event and the description keep the IN form.
            if (selectedConvertBillCount == 1)
            {
                sVal = String.Format(" {0} = {1}", field, values);
            }

            string desc = filterClauseWihtKey;
            // Plugins receive the default IN clause and can replace it through InSelectedRowsSQL,
            // supply their own key parameter and join table, or leave everything unchanged.
            InSelectedRowEventArgs e = new InSelectedRowEventArgs(Context, SourceBusinessInfo, SelectedRows, field, desc);
            EventProxy.FireOnInSelectedRow(e);
            string tip = ResManager.LoadKDString("受限于插件在事件(OnInSelectedRow)中增加的条件：","002002030033375", SubSystemType.Base);
            // A plugin-provided parameter means the keys reach the query through a join rather
            // than an inline IN list.
            if (e.SqlParamPKValues != null )
            {
                #region 最新方式范例
                SqlParamPKValues = e.SqlParamPKValues;

                // The plugin's join wins; otherwise the default split subquery, aliased sp, is
                // joined on FId to the key field.
                if (e.JoinTable != null)
                {
                    QueryBuilderParemeter.ExtJoinTables.Add(e.JoinTable);
                }
                else
                {
                    ExtJoinTableDescription join = new ExtJoinTableDescription
                    {
                        TableName = virtualTable,
                        TableNameAs = "sp",
                        FieldName = "FId",
                        ScourceKey = field,
                    };
                    QueryBuilderParemeter.ExtJoinTables.Add(join);
                }
                #endregion

                // The clause is added here only if the plugin rewrote it; when it is unchanged,
                // the join alone restricts the rows. A blank replacement adds no condition.
                if (!filterClauseWihtKey.Equals(e.InSelectedRowsSQL))
                {
                    filterClauseWihtKey = string.IsNullOrWhiteSpace(e.InSelectedRowsSQL) ? string.Empty : e.InSelectedRowsSQL;
                    QueryBuilderParemeter.FilterClauseWihtKey = StringUtils.JoinFilterString(filterClauseWihtKey,
                        this.QueryBuilderParemeter.FilterClauseWihtKey, "AND"); 
                }
            }
            else
            {
                // Without a plugin parameter, a rewritten clause is still ANDed onto the existing
                // filter, and a blank one adds nothing.
                if (!filterClauseWihtKey.Equals(e.InSelectedRowsSQL))
                {
                    filterClauseWihtKey = string.IsNullOrWhiteSpace(e.InSelectedRowsSQL) ? string.Empty : e.InSelectedRowsSQL;
                    QueryBuilderParemeter.FilterClauseWihtKey = StringUtils.JoinFilterString(filterClauseWihtKey,
                        this.QueryBuilderParemeter.FilterClauseWihtKey, "AND"); 
                }
                else
                {
                    //选择条目大于100，使用新方式解决SQL中满足查询条件IN(ID1,ID2,ID3)中IN后面的ID数量大于100的问题。
                    if (selectedConvertBillCount > 100)
                    {
                        // Above 100 ids the keys go in as one parameter through a join placed
                        // first, keeping long literal IN lists out of the SQL; e.g. 150 selections
                        // take this path, 100 do not.
                        ExtJoinTableDescription join = new ExtJoinTableDescription
                        {
                            TableName = virtualTable,
                            TableNameAs = "sp",
                            FieldName = "FId",
                            ScourceKey = field,JoinFirst=true
                        };
                        #region
                        // Duplicates are removed before the parameter value is built, while the
                        // cardinality hint still counts them.
                        var paramValue = ListUtils.ConvertQueryParameters(kDDbType, selectedIds.Distinct().ToArray());
                        SqlParamPKValues = new SqlParam("@PKValue", kDDbType, paramValue);
                        #endregion
                        QueryBuilderParemeter.ExtJoinTables.Add(join);
                    }
                    else
                    {
                        // With up to 100 ids, the IN or equality clause is ANDed onto any filter
                        // already present.
                        QueryBuilderParemeter.FilterClauseWihtKey = StringUtils.JoinFilterString(sVal,
                            this.QueryBuilderParemeter.FilterClauseWihtKey, "AND");
                    }
                    // The description prefix changes only on this default path; every other path
                    // keeps the plugin-condition prefix loaded above.
                    tip = ResManager.LoadKDString("内码不存在，选单条件：","002002030033374", SubSystemType.Base);
                }

            }

            // The description shows the clause in effect: the plugin's replacement, an empty
            // string for a blank one, or the default IN clause.
            FilterDescription filterDesc = new FilterDescription("", filterClauseWihtKey, tip + filterClauseWihtKey, FilterModel.GetAllRecords);
            FilterDescList.Add(filterDesc);
        }
        private static string JoinNumericIds(string[] ids)
        {
            // Integer style accepts surrounding whitespace and a leading sign, so " +007" becomes
            // "7"; values outside the long range throw.
            return String.Join(",", ids.Select(p => long.Parse(p, NumberStyles.Integer, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)).ToArray());
        }

        /// <summary>
        /// 是否通过分录过滤
        /// </summary>
        /// <returns></returns>
        private bool IsGetRowByEntryId()
        {
            // Entry mode needs a configured source entry. All checks look only at the first
            // selected row, so an empty SelectedRows throws from First once an entry key is
            // configured.
            if (string.IsNullOrEmpty(Configuration.SourceEntryKey)) return false;
            var selectedRow = SelectedRows.First();

            if (string.IsNullOrEmpty(selectedRow.EntryPrimaryKeyValue)) return false;

            // The first row must belong to the configured entry, compared case-insensitively.
            if (!Configuration.SourceEntryKey.Equals(selectedRow.EntryEntityKey, StringComparison.OrdinalIgnoreCase)) return false;

            bool selectByBillId = false;
            // The SelectByBillId option forces bill mode even when entry keys are present.
            Option.TryGetVariableValue<bool>("SelectByBillId", out selectByBillId);
            if (selectByBillId) return false;

            return true;
        }
    }
}

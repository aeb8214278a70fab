/*
 * Reads the source rows for a push conversion. When nothing passes the filters, it can also
 * explain which filters removed the rows. Do queries through a ConvertQueryService built around
 * the GetAllRecords filter, optionally limited by a primary-key temp-table parameter. An empty
 * result raises a validation exception whose message may carry a WhyNoData analysis. Otherwise
 * AnalyzeTakeFail records take-fail counts, and test mode publishes the SQL and counts into Option
 * before aborting. A normal run sorts the rows by the rule and lets the plug-in replace them.
 * WhyNoData and AnalyzeTakeFail re-query per filter by editing the shared QueryBuilderParemeter
 * and restoring it, and fill the fields that SetPushOperateVariables publishes.
 */
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.SQL;
using Kingdee.BOS.Util;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyPush
{
    /// <summary>
    /// 获取源单业务单据体数据
    /// </summary>
    public sealed class GetSourceDataAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        /// <summary>
        /// Explanation rows gathered by GetFilterRowsMsg and the WhyNoData summary;
        /// SetPushOperateVariables publishes the list as part of the test data.
        /// </summary>
        readonly List<FilterDescData> _filterDescDatas = new List<FilterDescData>();
        /// <summary>
        /// Test results keyed by name; the whole dictionary is stored into Option under one
        /// variable.
        /// </summary>
        readonly ConcurrentDictionary<string, object> _testDataDict = new ConcurrentDictionary<string, object>();
        readonly ConvertService _convertService = new ConvertService();
        /// <summary>
        /// Row total reported in test mode. WhyNoData sets it to the selected row count, and
        /// AnalyzeTakeFail sets it to the selection count; it stays zero only if neither ran.
        /// </summary>
        private long _allCount;
        /// <summary>
        /// Set from the Option variable at the start of Do; when true, Do stops with an empty
        /// validation exception instead of returning data.
        /// </summary>
        private bool _isTest;

        /// <summary>
        /// 上下文
        /// </summary>
        [InputProperty]
        public Context Context { get; set; }
        /// <summary>
        /// 业务参数
        /// </summary>
        [InputProperty]
        public OperateOption Option { get; set; }
        /// <summary>
        /// 源单数据包
        /// </summary>
        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }
        /// <summary>
        /// 字段别名
        /// </summary>
        [InputProperty]
        public Dictionary<string, string> DicFieldAlias { get; set; }
        /// <summary>
        /// 取数语句构造参数
        /// </summary>
        [InputProperty]
        public QueryBuilderParemeter QueryBuilderParemeter { get; set; }
        /// <summary>
        /// Filter descriptions; the entry whose FilterModel is GetAllRecords acts as the base
        /// condition, and the entry marked IsDefualt supplies extra instructions for messages.
        /// </summary>
        [InputProperty]
        public List<FilterDescription> FilterDescList { get; set; }
        /// <summary>
        /// When not blank, replaces the default "cannot push" text in the no-data exception.
        /// </summary>
        [InputProperty]
        public string FilterAlertMessage { get; set; }
        /// <summary>
        /// 转换插件
        /// </summary>
        [InputProperty]
        public ConvertPlugInProxy EventProxy { get; set; }
        /// <summary>
        /// 下推链式转换临时表的参数设置集合
        /// </summary>
        [InputProperty]
        public SqlParam SqlParamPKValues { get; set; }
        /// <summary>
        /// 当前选中的源单行
        /// </summary>
        [InputProperty]
        public IEnumerable<ListSelectedRow> SelectedRows { get; set; }
        /// <summary>
        /// 当前需要取数的源单数据包子实体
        /// </summary>
        [InputProperty]
        public string SourceEntryKey { get; set; }
        /// <summary>
        /// 当前需要去数的源单数据包子实体的子实体
        /// </summary>
        [InputProperty]
        public string SourceSubEntryKey { get; set; }
        /// <summary>
        /// 对应起始业务对象数据
        /// </summary>
        [OutputProperty]
        public DynamicObjectCollection SourceData { get; set; }

        /// <summary>
        /// 当前转换的选单行记录数
        /// </summary>
        [InputProperty]
        public int SelectedConvertBillCount { get; set; }

        /// <summary>
        /// 可否按单据选取
        /// </summary>
        [InputProperty]
        public bool SelectedByBill { get; set; }


        /// <summary>
        /// 选单转单携带失败数据提示
        /// </summary>
        [OutputProperty]
        public ConvertTakeDataInfo ConvertTakeData { get; set; }
        /// <summary>
        /// 筛选不通过的附加提示
        /// </summary>
        [InputProperty]
        public string FilterAdditionalInstructions { get; set; }

        public override void Do()
        {
            // Title shared by both validation exceptions Do can throw.
            var title = ResManager.LoadKDString("不符合下推条件", "002002030001807", SubSystemType.BD, new object[] { });
            // With a null Option, test mode and the option-level WhyNoData switch are both false.
            _isTest = this.Option != null && this.Option.GetVariableValue("_ConverTestParamKey_IsTest", false);
            var enableWhyNoData = this.Option != null && this.Option.GetVariableValue("_ConverParamKey_EnableWhyNoData", false);
            // The analysis runs if the option asks for it, if this is a test run, or if
            // ConvertService reports it enabled for the context.
            enableWhyNoData = enableWhyNoData || _isTest || _convertService.GetEnableWhyNoData(this.Context);

            using (new SessionScope())
            {
                // May be null; the query service receives whatever was found.
                var filterAllRecord = FilterDescList.FirstOrDefault(t => t.FilterModel == FilterModel.GetAllRecords);
                IQueryService service = new ConvertQueryService(EventProxy, this.SourceBusinessInfo, filterAllRecord);

                string querySql;
                //取数
                DynamicObjectCollection data;
                // With a PK temp-table parameter, the query is bound to it; otherwise no extra SQL
                // parameters are passed.
                if (this.SqlParamPKValues != null)
                {
                    List<SqlParam> parms = new List<SqlParam>(1) { this.SqlParamPKValues };
                    data = service.GetDynamicObjectCollectionAndQuerySql(this.Context, this.QueryBuilderParemeter, parms, out querySql);
                }
                else
                {
                    data = service.GetDynamicObjectCollectionAndQuerySql(this.Context, this.QueryBuilderParemeter, null, out querySql);
                }
                // No rows means the push cannot go on; the method always throws from this branch.
                if (data.Count == 0)
                {
                    var msg = ResManager.LoadKDString("不符合下推条件，无法下推！", "002002030001804", SubSystemType.BD);
                    if (!string.IsNullOrWhiteSpace(FilterAlertMessage))
                    {
                        msg = FilterAlertMessage;
                    }

                    // WhyNoData runs before SetPushOperateVariables so that _allCount and the
                    // filter explanation rows are already filled when test data is published.
                    var whyNoData = enableWhyNoData ? WhyNoData(service) : string.Empty;

                    if (_isTest)
                    {
                        SetPushOperateVariables(querySql, data.Count);
                    }
                    // The optional analysis text is appended directly after the message, which
                    // starts with two blank lines of its own.
                    throw new KDExceptionValidate("convert", title, msg + whyNoData);
                }
                // Called before the test-mode branch so that _allCount and any take-fail text
                // exist when test data is stored.
                AnalyzeTakeFail(service, data);

                if (this._isTest)
                {
                    SetPushOperateVariables(querySql, data.Count);
                    // Test mode ends here with blank title and message; the SQL and counts were
                    // already placed in Option.
                    throw new KDExceptionValidate("convert", string.Empty, string.Empty);
                }

                //根据规则排序
                var sortData = ConvertHelper.SortSourceData(this.Option, this.Configuration.Rule, this.SourceBusinessInfo, this.SourceEntryKey, this.SourceSubEntryKey, this.DicFieldAlias, this.SelectedRows, data);

                {
                    // The plug-in gets the sorted rows together with the query builder and PK
                    // parameters, and may swap the collection.
                    var e = new GetSourceDataEventArgs(this.Context, this.SourceBusinessInfo, sortData) { DicFieldAlias = this.DicFieldAlias };
                    e.QueryBuilderParemeter = this.QueryBuilderParemeter;
                    e.SqlParamPKValues = SqlParamPKValues;
                    this.EventProxy.FireOnGetSourceData(e);
                    // Whatever collection the plug-in left in the event args becomes the output,
                    // not necessarily the sorted one.
                    sortData = e.SourceData;
                    this.SourceData = sortData;
                }


            }
        }

        /// <summary>
        /// Publishes test-run results into Option; does nothing when Option is null.
        /// </summary>
        private void SetPushOperateVariables(string querySql, int dataCount)
        {
            if (this.Option == null)
            {
                return;
            }

            // Falls back to the selected bill count only when no count was recorded yet and rows
            // were found. Example: _allCount 0, dataCount 5, SelectedConvertBillCount 8 gives 8.
            // With dataCount 0 the value stays as it was.
            this._allCount = this._allCount == 0 && dataCount > 0 &&
                             this.SelectedConvertBillCount > 0
                ? this.SelectedConvertBillCount
                : this._allCount;


            _testDataDict["_ConverTestParamKey_AllCount"] = this._allCount;
            _testDataDict["_ConverTestParamKey_DataCount"] = dataCount;

            //sql返回数据库替换后的数据
            var querySqlReplace = string.Empty;
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(querySql))
            {
                // A blank SQL is published as an empty string; otherwise the SQL is translated for
                // the context's database type so the stored text matches what that database runs.
                querySqlReplace = TransUtil.Translate(querySql, (int)Context.DatabaseType);
            }
            _testDataDict["_ConverTestParamKey_QerySql"] = querySqlReplace;

            _testDataDict["_ConverTestParamKey_TestFilterDescs"] = this._filterDescDatas;

            // The dictionary object itself is stored, together with the live _filterDescDatas list
            // it references.
            this.Option.SetVariableValue("_ConverTestParamKey_TestData", _testDataDict);

        }

        /// <summary>
        /// When the rule's take-fail tip is enabled, counts the selected rows that were not
        /// returned, then finds out per filter how many rows each one drops, and adds a
        /// BillCountNoMatch take-fail message.
        /// </summary>
        private void AnalyzeTakeFail(IQueryService service, DynamicObjectCollection data)
        {
            if (this.Configuration.Rule.EnabledTakeFailTip)
            {
                var convertPolicy = this.Configuration.Rule.Policies.First(x => x is DefaultConvertPolicyElement);
                // A null entry means a whole-bill conversion; otherwise rows are compared by entry
                // primary key.
                EntryEntity entrySource = SourceBusinessInfo.GetEntryEntity(Configuration.SourceEntryKey);
                var form = this.SourceBusinessInfo.GetForm();
                var allCount = 0;
                var selectCount = this.SelectedConvertBillCount;
                var countParemeter = new QueryBuilderParemeter();
                countParemeter.FormId = form.Id;
                countParemeter.BusinessInfo = SourceBusinessInfo;
                var param = new List<SqlParam>();
                // The count query copies the PK parameter and extra joins when a temp table is
                // used; otherwise it takes the GetAllRecords filter text instead.
                if (this.SqlParamPKValues != null)
                {
                    param.Add(this.SqlParamPKValues);
                    foreach (var join in QueryBuilderParemeter.ExtJoinTables)
                    {
                        countParemeter.ExtJoinTables.Add(join);
                    }
                }
                else
                {
                    var filter = FilterDescList.FirstOrDefault(t => t.FilterModel == FilterModel.GetAllRecords);
                    countParemeter.FilterClauseWihtKey = filter.Filter;
                }
                // The header primary key is selected first, so the entry key added below sits at
                // index 1 of each count row.
                countParemeter.SelectItems.Add(ConvertHelper.CreateSelectItem(form.PkFieldName));

                var selectPks = new List<string>();
                var pks = new List<string>();
                if (entrySource == null) //单据转换
                {
                    // For whole bills, the selected header keys are compared with the header keys
                    // of the returned rows.
                    selectPks = this.SelectedRows.Select(x => x.PrimaryKeyValue).ToList();
                    pks = data.Select(x => x[form.PkFieldName].Object2String()).ToList();
                }
                else
                {
                    var entryPkName = $"{entrySource.Key}_{entrySource.EntryPkFieldName}";
                    countParemeter.SelectItems.Add(ConvertHelper.CreateSelectItem(entryPkName));
                    pks = data.Select(x => x[entryPkName].Object2String()).ToList();
                    // When selected by bill, the selected entry rows are not listed one by one.
                    // The count query fetches every entry of the chosen bills, and its result sets
                    // both the count and the key list.
                    if (this.SelectedByBill)
                    {
                        var countData = service.GetDynamicObjectCollection(this.Context, countParemeter, param);
                        selectCount = countData.Count;
                        selectPks = countData.Select(x => x[1].Object2String()).ToList();
                    }
                    else
                    {
                        selectPks = this.SelectedRows.Select(x => x.EntryPrimaryKeyValue).ToList();
                    }
                }

                // Counts selected keys absent from the result, skipping blank ones. Example:
                // selected A, B, C and returned A, C give 1.
                foreach (var pk in selectPks)
                {
                    if (!pk.IsNullOrEmptyOrWhiteSpace() && !pks.Contains(pk))
                        allCount++;
                }

                // Nothing was dropped, so there is no tip; only the selection count is recorded
                // for test output.
                if (allCount <= 0)
                {
                    _allCount = selectCount;
                    return;
                }

                var builder = new StringBuilder();
                var countMessage = string.Format(
                    ResManager.LoadKDString("共计{0}行，不满足转换条件携带失败有{1}行", "002002030035487",
                        SubSystemType.BD), selectCount.ToString(), allCount.ToString());
                builder.AppendLine(countMessage);

                // Empty on the PK-parameter path, where no filter text was copied to the count
                // query.
                string defaultFilter = countParemeter.FilterClauseWihtKey;
                var originalFilter = QueryBuilderParemeter.FilterClauseWihtKey;
                var seq = 1;
                var ftDefault = FilterDescList.FirstOrDefault(item => item.IsDefualt);
                // Each filter is re-run on its own, joined with the base filter, against the
                // shared builder.
                foreach (var filterItem in FilterDescList)
                {
                    if (filterItem.FilterModel == FilterModel.GetAllRecords)
                    {
                        if (defaultFilter.IsNullOrEmptyOrWhiteSpace())
                        {
                            // There is no base filter text to test alone, so this entry is
                            // skipped.
                            continue;
                        }

                        // This overwrites the shared QueryBuilderParemeter filter; it is restored
                        // after the loop because SortSourceData and the OnGetSourceData event later
                        // read the same instance.
                        QueryBuilderParemeter.FilterClauseWihtKey = defaultFilter;
                    }
                    else
                    {
                        QueryBuilderParemeter.FilterClauseWihtKey =
                            StringUtils.JoinFilterString(defaultFilter, filterItem.Filter);
                    }
                    // The same param list is reused so the temp-table restriction still applies.
                    var filterDataAll = service.GetDynamicObjectCollection(this.Context, QueryBuilderParemeter, param);
                    // allCount is reused here as the row count for this filter.
                    allCount = filterDataAll.Distinct().Count();

                    // A filter that returns fewer rows than were selected is reported with the
                    // difference. Example: 10 selected and 7 returned gives 3 rows.
                    if (allCount < selectCount)
                    {
                        var rowsMsg = GetFilterRowsMsg(filterItem, seq, selectCount - allCount, filterItem.FilterDesc, ftDefault);
                        builder.AppendLine(rowsMsg);
                        seq++;
                    }
                }

                // Restores the caller's filter before the builder is used for sorting and the
                // plug-in event.
                QueryBuilderParemeter.FilterClauseWihtKey = originalFilter;
                ConvertTakeData = ConvertTakeHelper.AddTakeFail(ConvertTakeData, TakeFailType.BillCountNoMatch, builder.ToString());
                _allCount = selectCount;
            }

        }

        /// <summary>
        /// A null filterItem makes a summary row with only the sequence number and message.
        /// </summary>
        private void AddFilterDescDataItem(FilterDescription filterItem, long row, string rowsMsg)
        {
            var filterDataItem = new FilterDescData
            {
                Row = row,
                RowsMsg = rowsMsg
            };
            if (filterItem != null)
            {
                filterDataItem.Filter = filterItem.Filter;
                filterDataItem.FilterDesc = filterItem.FilterDesc;
                filterDataItem.FilterSource = filterItem.FilterSource;
            }
            this._filterDescDatas.Add(filterDataItem);
        }

        /// <summary>
        /// Builds the "why no data" text. It first counts rows under the base condition, then
        /// re-counts with each filter added, and names each filter that removes rows. It returns an
        /// empty string when there is no GetAllRecords filter.
        /// </summary>
        private string WhyNoData(IQueryService service)
        {
            var builder = new StringBuilder();

            var whyAnalysis = ResManager.LoadKDString("取数失败原因分析：", "002002030024386",
                SubSystemType.BD);

            builder.AppendLine("");
            builder.AppendLine("");
            builder.AppendLine(whyAnalysis);

            var seq = 1;

            var filterAllRecord = FilterDescList.FirstOrDefault(t => t.FilterModel == FilterModel.GetAllRecords);

            if (filterAllRecord == null)
            {
                // The header text already built is discarded, and no counts or explanation rows
                // are recorded.
                return "";
            }

            var ftDefault = FilterDescList.FirstOrDefault(item => item.IsDefualt);

            // Saved so it can be put back on the shared builder before returning.
            var defaultFilter = QueryBuilderParemeter.FilterClauseWihtKey;

            var param = new List<SqlParam>();

            var toalFilter = string.Empty;
            // On the temp-table path, the filter text is cleared so the count depends only on the
            // PK parameter; otherwise the base filter alone is counted.
            if (this.SqlParamPKValues != null)
            {
                param.Add(this.SqlParamPKValues);
                QueryBuilderParemeter.FilterClauseWihtKey = string.Empty;
            }
            else
            {
                QueryBuilderParemeter.FilterClauseWihtKey = filterAllRecord.Filter;
                toalFilter = filterAllRecord.Filter;
            }
            //1.待下行数
            var dataTatolCountService = new ConvertCountQueryService();
            var dataTatolCount = dataTatolCountService.GetDataRowCountNoRefItem(this.Context, QueryBuilderParemeter, param);

            // A zero count falls back to the number of selected bills, so the first line still
            // reports a selection size.
            var selectRows = dataTatolCount == 0 ? this.SelectedConvertBillCount : dataTatolCount;

            var filterRowCountMessage = string.Format(
                ResManager.LoadKDString("{0}. 共选择了{1}行数据进行下推；", "002002030025400",
                    SubSystemType.BD), seq, selectRows);

            AddFilterDescDataItem(null, seq, filterRowCountMessage);
            builder.AppendLine(filterRowCountMessage);
            seq++;
            // Even the base condition returns nothing, so only that filter is blamed; its raw
            // filter text is used when it has no description.
            if (dataTatolCount == 0)
            {
                var failFilterDesc = filterAllRecord.FilterDesc.IsNullOrEmptyOrWhiteSpace()
                    ? filterAllRecord.Filter
                    : filterAllRecord.FilterDesc;

                var rowsMessage = GetFilterRowsMsg(filterAllRecord, seq, selectRows, failFilterDesc, ftDefault);
                builder.AppendLine(rowsMessage);
            }
            else
            {
                // Each filter is counted together with the base filter text, which is empty on the
                // temp-table path.
                foreach (var filterItem in FilterDescList)
                {
                    if (filterItem.FilterModel == FilterModel.GetAllRecords)
                    {
                        if (toalFilter.IsNullOrEmptyOrWhiteSpace())
                        {
                            continue;
                        }
                        QueryBuilderParemeter.FilterClauseWihtKey = toalFilter;
                    }
                    else
                    {
                        QueryBuilderParemeter.FilterClauseWihtKey = StringUtils.JoinFilterString(toalFilter, filterItem.Filter);
                    }

                    var dataCount = dataTatolCountService.GetDataRowCountNoRefItem(this.Context, QueryBuilderParemeter, param);

                    // Only filters that remove rows are listed. Example: base count 10 and
                    // filtered count 6 report 4 rows; here selectRows equals the base count
                    // because it is non-zero.
                    if (dataCount < dataTatolCount)
                    {
                        var message = GetFilterRowsMsg(filterItem, seq, selectRows - dataCount, filterItem.FilterDesc, ftDefault);
                        builder.AppendLine(message);
                        seq++;
                    }
                }
            }

            // Records the selection size for the test output published afterwards.
            _allCount = selectRows;
            QueryBuilderParemeter.FilterClauseWihtKey = defaultFilter;
            return builder.ToString();
        }

        /// <summary>
        /// Formats one numbered "rows do not meet the filter" line and records it as an explanation
        /// row. For the GetAllRecords filter, the description shown may be swapped for additional
        /// instructions.
        /// </summary>
        private string GetFilterRowsMsg(FilterDescription filterObject, int filterSeq, long filterCount, string filterDesc,
            FilterDescription defualtDesc)
        {
            // A null description is formatted as empty and cannot break the IndexOf check.
            filterDesc = filterDesc ?? string.Empty;
            var filterRowsMessage = ResManager.LoadKDString("{0}. 有{1}行数据不满足下推数据筛选条件：{2}", "002002030026230",
                SubSystemType.BD);
            var rowsMsg = string.Format(filterRowsMessage,
                filterSeq, filterCount, filterDesc);
            // The IsDefualt filter's description wins over the FilterAdditionalInstructions
            // property.
            var filterAdditionalInstructions = defualtDesc != null ? defualtDesc.FilterDesc : FilterAdditionalInstructions;
            if (filterObject.FilterModel == FilterModel.GetAllRecords && !filterAdditionalInstructions.IsNullOrEmptyOrWhiteSpace())
            {
                var befromMsg = ResManager.LoadKDString("受限于插件在事件(OnInSelectedRow)中增加的条件：", "002002030033375", SubSystemType.BD);
                // If the description already carries the plug-in condition prefix, that prefix is
                // kept and the instructions follow it; otherwise the instructions replace the
                // description.
                if (filterDesc.IndexOf(befromMsg, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    filterDesc = befromMsg + filterAdditionalInstructions;
                }
                else
                {
                    filterDesc = filterAdditionalInstructions;
                }
            }
            // The stored row uses the message built before any swap, while the returned text uses
            // the swapped description.
            AddFilterDescDataItem(filterObject, filterSeq, rowsMsg);
            var filterRowsMsg = string.Format(filterRowsMessage, filterSeq, filterCount, filterDesc);
            return filterRowsMsg;
        }
    }
}

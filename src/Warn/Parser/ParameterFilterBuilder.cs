/*
 * Builds the query parameters that warning evaluation uses to read its source data. For bill-style
 * sources it builds a SqlBuilderParameter holding the selected field keys, an optional filter
 * clause and the entity tables those keys belong to. For report sources it builds RptParams
 * wrapping the filter string. Select keys come from message variables, named variable fields or
 * form fields, and base data fields are extended to "Key.DisplayField". Key lists are merged
 * ignoring case, and the first spelling seen is kept. The second class is an obsolete holder of
 * parse-time state whose derived properties are computed once on first read and then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Warn.PlugIn.Args;
using Kingdee.BOS.Core.Warn.LlightApp;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Core.Warn.Variable;
using Kingdee.BOS.App.Core.Warn.MergeTitle;
using SummaryField = Kingdee.BOS.Core.CommonFilter.SummaryField;

namespace Kingdee.BOS.App.Core.Warn.Parser {
    /// <summary>
    /// 参数过滤器生成器
    /// </summary>
    public class ParameterFilterBuilder {

        /// <summary>
        /// 预警服务端构造Sql查询参数对象
        /// </summary>
        /// <param name="queryInfo"></param>
        /// <param name="messageVariablies">所包含的参数变量（必须包含主键，不存在也需要带上）</param>
        /// <param name="filterString">预警条件</param>
        /// <returns></returns>
        public SqlBuilderParameter CreateDataSourceSqlFilterParam(QueryInfo queryInfo, List<WarnMessageVeriable> messageVariablies, List<WarnNameVariableField> variableFields, string filterString) {
            // Contains here is case-sensitive, so the lower-cased primary key is appended unless a
            // message variable supplied exactly that spelling.
            var pkName = GetPkFieldName(queryInfo.Businessinfo).ToLowerInvariant();
            var selectKeys = CreateSelectFieldKeys(messageVariablies);
            if(!selectKeys.Contains(pkName)) {
                selectKeys.Add(pkName);
            }
            // Variable-field keys come back upper-cased. The merge keeps every message-variable
            // spelling and appends only the variable keys not already present ignoring case; e.g.
            // ["FBillNo"] merged with ["FBILLNO","FDATE"] gives ["FBillNo","FDATE"].
            var variableKeys = CreateSelectFieldKeys(variableFields);
            // 变量中存的是字段标识，统一成大小写就好


            selectKeys = IgnoreCaseDistinctMargeSelectKeys(selectKeys, variableKeys);
            var builder = new SqlBuilderParameter();
            // An empty or null filter leaves FilterClauseWihtKey at its default.
            if(!StringUtils.IsEmpty(filterString)) {
                builder.FilterClauseWihtKey = filterString;
            }
            builder.SelectedFieldKeys = selectKeys;
            // Must run after SelectedFieldKeys is assigned, because it reads those keys, appends
            // entry primary keys to them and fills SelectEntityTables.
            SetSelectEntityTables(queryInfo, builder);
            return builder;
        }

        /// <summary>
        /// 预警服务端构造Sql查询参数对象
        /// </summary>
        /// <param name="queryInfo"></param>
        /// <param name="messageVariablies"></param>
        /// <param name="filterString">预警条件</param>
        /// <returns></returns>
        public SqlBuilderParameter CreateSqlFilterParam(QueryInfo queryInfo, List<WarnMessageVeriable> messageVariablies, string filterString) {

            // Same primary-key and entity-table steps as CreateDataSourceSqlFilterParam, without
            // the named-variable merge.
            var pkName = GetPkFieldName(queryInfo.Businessinfo).ToLowerInvariant();
            var selectKeys = CreateSelectFieldKeys(messageVariablies);
            if(!selectKeys.Contains(pkName)) {
                selectKeys.Add(pkName);
            }
            var builder = new SqlBuilderParameter();
            if(!StringUtils.IsEmpty(filterString)) {
                builder.FilterClauseWihtKey = filterString;
            }
            builder.SelectedFieldKeys = selectKeys;
            SetSelectEntityTables(queryInfo, builder);
            return builder;
        }
        #region 
        /// <summary>
        /// The RptParams subclass is picked from the form's ModeTypeSubId. The filter string is
        /// wrapped in a FilterParameter, and the custom filter object is built from the report's
        /// own filter form, falling back to BOS_CommonFilter when none is configured.
        /// </summary>
        public RptParams CreateReportFilterParam(Context ctx, BusinessInfo info, string filterString) {
            var rptParam = CreateRptParams(info.GetForm().ModeTypeSubId);
            rptParam.FormId = info.GetForm().Id;
            // 预警无需分页
            rptParam.EndRow = -1;
            rptParam.StartRow = 0;
            rptParam.FilterParameter = new FilterParameter(filterString, null);

            // 看看报表是否有通用方案
            string filterformId = info.GetForm().FilterObject;
            if(StringUtils.IsEmpty(filterformId)) {
                filterformId = "BOS_CommonFilter";
            }
            var filterMeta = WarnParserHelper.GetFormMetadata(ctx, filterformId);
            // CustomFilter is a new, empty dynamic object of the filter form's type, so it has the
            // form's structure but no filter values set.
            rptParam.FilterParameter.CustomFilter = new DynamicObject(filterMeta.BusinessInfo.GetDynamicObjectType());

            // Each collection that is still null is replaced by an empty list, so later code that
            // enumerates or adds to these lists does not meet a null.
            if(rptParam.FilterParameter.SelectedEntities == null) {
                rptParam.FilterParameter.SelectedEntities = new List<FilterEntity>();
            }
            if(rptParam.FilterParameter.SummaryRows == null) {
                rptParam.FilterParameter.SummaryRows = new List<SummaryField>();
            }
            if(rptParam.FilterParameter.FilterRows == null) {
                rptParam.FilterParameter.FilterRows = new List<FilterRow>();
            }
            if(rptParam.FilterParameter.SortRows == null) {
                rptParam.FilterParameter.SortRows = new List<SortRow>();
            }
            if(rptParam.FilterParameter.ColumnInfo == null) {
                rptParam.FilterParameter.ColumnInfo = new List<ColumnField>();
            }
            return rptParam;
        }

        /// <summary>
        /// 902 gives MoveRptParams and 901 gives TreeRptParams. 900, 903 and every other value give
        /// a plain RptParams, so the explicit 900 and 903 cases behave exactly like the default.
        /// </summary>
        private RptParams CreateRptParams(int modeTypeSubId) {
            switch(modeTypeSubId) {
                case 900:
                case 903:
                    return new RptParams();
                case 902:
                    return new MoveRptParams();
                case 901:
                    return new TreeRptParams();
                default:
                    return new RptParams();
            }
        }
        #endregion

        #region 选择字段

        /// <summary>
        /// result holds upper-cased forms only for the duplicate check, while assistSelectKeys
        /// keeps the original spellings and is what gets returned. Example: "FMaterialId" (a base
        /// data field with display "FName") followed by "fmaterialid" yields
        /// ["FMaterialId","FMaterialId.FName"]. A null FiledName throws at ToUpperInvariant.
        /// </summary>
        public List<string> CreateSelectFieldKeys(IEnumerable<WarnMessageVeriable> messageVariablies) {

            var result = new List<string>();
            var assistSelectKeys = new List<string>();
            if(ListUtils.IsEmpty(messageVariablies)) {
                return result;
            }
            string filedName;
            foreach(var messageVariablie in messageVariablies) {
                filedName = messageVariablie.FiledName;
                // 大写的判断，小写返回
                // 获取的变量即需要选择字段用于预警条件控制，变量即参数变量
                if(!result.Contains(filedName.ToUpperInvariant())) {
                    result.Add(filedName.ToUpperInvariant());
                    assistSelectKeys.Add(filedName);
                }
                // 处理扩展 基础资料的显示字段
                if(messageVariablie.IsBaseDataField) {
                    // A base data variable also selects its display sub-field as "Field.Display",
                    // checked for duplicates in the same case-insensitive way.
                    filedName = filedName + "." + messageVariablie.SrcDisplayFieldName;
                    if(!result.Contains(filedName.ToUpperInvariant())) {
                        result.Add(filedName.ToUpperInvariant());
                        assistSelectKeys.Add(filedName);
                    }
                }
            }
            return assistSelectKeys;
        }

        /// <summary>
        /// When FormField is set, the form element's key replaces the stored name. Plain keys are
        /// returned upper-cased. An empty or null list gives an empty result.
        /// </summary>
        public List<string> CreateSelectFieldKeys(List<WarnNameVariableField> variableFields) {
            // 获取的变量即需要选择字段用于预警条件控制，变量即参数变量
            var result = new List<string>();
            if(ListUtils.IsEmpty(variableFields)) {
                return result;
            }
            string filedName;
            foreach(var filed in variableFields) {
                filedName = filed.FieldName;
                // 若变量中存储的字段与表单元素字段不同，则以表单元素为准
                if(filed.FormField != null) {
                    filedName = filed.FormField.Key;
                    // seleckey只有小写的才正常取值
                    if(filed.FormField is BaseDataField) {
                        var baseDataField = filed.FormField as BaseDataField;
                        // filedName now holds "Key.Display", so for a base data form field the
                        // bare key is never added, only the dotted key, first in its original case
                        // and then through the check below.
                        filedName = filedName + "." + baseDataField.SrcDisplayFieldName;
                        if(!result.Contains(filedName.ToUpperInvariant())) {
                            result.Add(filedName);
                        }
                    }
                }
                if(!result.Contains(filedName.ToUpperInvariant())) {
                    result.Add(filedName.ToUpperInvariant());
                }
            }
            return result;
        }

        #endregion
        /// <summary>
        /// 自动补足实体列表
        /// </summary>
        /// <param name="queryInfo"></param>
        /// <param name="sqlBuilderParameter"></param>
        /// <returns></returns>
        private void SetSelectEntityTables(QueryInfo queryInfo, SqlBuilderParameter sqlBuilderParameter) {
            // With no key list there is nothing to resolve, so no tables are added and the keys
            // stay untouched.
            var selectKeys = sqlBuilderParameter.SelectedFieldKeys;
            if(selectKeys == null) {
                return;
            }
            var selectFields = queryInfo.SelectFields.Where(x => selectKeys.Any(c => StringUtils.EqualsIgnoreCase(c, x.Key))).ToList();
            // Fewer matches than keys means some keys are not select fields of the query. That
            // only produces a debug message naming the root entity, or DTONS when there is no root
            // table, and the unmatched keys stay selected.
            if(selectFields.Count < selectKeys.Count) {
                var noExistsKeys = selectKeys.Where(c => !queryInfo.SelectFields.Any(x => StringUtils.EqualsIgnoreCase(x.FieldName, c))).ToList();
                var dtoNo = queryInfo.Businessinfo.RootTable != null ? queryInfo.Businessinfo.RootTable.Entity.Name : queryInfo.Businessinfo.DTONS;
                WarnParserHelper.Debug("the busisnessinfo not exists '{0}' the key:{1}", dtoNo, string.Join(",", noExistsKeys));
            }
            // 处理for entity _seq_ 这种
            var allTableKeys = queryInfo.SelectFields.Where(x => selectKeys.Any(c => StringUtils.EqualsIgnoreCase(c, x.Key)) && x.EntityTable != null).Select(x => x.EntityTable.Key).Distinct().ToList();
            var entitys = queryInfo.EntityTables.Where(x => allTableKeys.Contains(x.Key)).ToList();
            if(sqlBuilderParameter.SelectEntityTables == null) {
                sqlBuilderParameter.SelectEntityTables = new List<EntityTable>();
            }
            // The entry primary keys of those tables are merged in without disturbing existing
            // spellings, so keys added by a caller stay as they were.
            var items = GetEntityPkFieldName(queryInfo, entitys.ToList());
            selectKeys = IgnoreCaseDistinctMargeSelectKeys(selectKeys, items);
            sqlBuilderParameter.SelectedFieldKeys = selectKeys;
            foreach(var item in entitys) {
                // Tables already present in SelectEntityTables, for example ones set by the
                // caller, are not added a second time.
                if(!sqlBuilderParameter.SelectEntityTables.Contains(item)) {
                    sqlBuilderParameter.SelectEntityTables.Add(item);
                }
            }
        }
        /// <summary>
        /// Returns the form's PkFieldName unchanged. Both builder methods lower-case it themselves.
        /// </summary>
        protected string GetPkFieldName(BusinessInfo businessInfo) {
            return businessInfo.GetForm().PkFieldName;
        }

        /// <summary>
        /// 忽略大小写去重,保留主集合
        /// </summary>
        /// <param name="baseSelectKeys">主集合</param>
        /// <param name="margeKeys">被合并的集合</param>
        /// <returns></returns>
        protected List<string> IgnoreCaseDistinctMargeSelectKeys(List<string> baseSelectKeys, List<string> margeKeys) {
            // 合并相同的[大小写]字段
            var baseKeys = baseSelectKeys.ToList();
            // Works on a copy, so the caller's base list is not modified. Duplicates already
            // inside the base list stay, and null merge keys are skipped. Each merge key is
            // checked against everything kept so far, so repeats inside margeKeys also collapse.
            // The base list must be non-null, since ToList on null throws.
            foreach(var key in margeKeys) {
                if(key != null && !baseKeys.Any(c => StringUtils.EqualsIgnoreCase(key, c))) {
                    baseKeys.Add(key);
                }
            }
            return baseKeys;
        }
        #region  
        /// <summary>
        /// 生成参数
        /// </summary>
        /// <param name="sqlBuilderParameter"></param>
        /// <param name="selectKeys"></param>
        public void AddSelectKey(SqlBuilderParameter sqlBuilderParameter, List<string> selectKeys) {
            // 合并相同的[大小写]字段
            var addSlectKeys = selectKeys.Select(c => c.ToUpperInvariant()).ToList();
            // New keys are upper-cased first, so a genuinely new key appears in upper case, while
            // a key matching an existing entry ignoring case leaves the existing spelling.
            // SelectedFieldKeys must already be set. SelectEntityTables is not updated here.
            sqlBuilderParameter.SelectedFieldKeys = IgnoreCaseDistinctMargeSelectKeys(sqlBuilderParameter.SelectedFieldKeys, addSlectKeys); ;
        }
        // 构建后增加选择字段
        public void AddSelectKey(SqlBuilderParameter sqlBuilderParameter, List<Field> fields) {
            var filedKeys = CreateSelectFieldKeys(fields);
            // Same merge, using keys derived from form fields by the overload below.
            sqlBuilderParameter.SelectedFieldKeys = IgnoreCaseDistinctMargeSelectKeys(sqlBuilderParameter.SelectedFieldKeys, filedKeys); ;
        }
        /// <summary>
        /// Every key is upper-cased and duplicates are dropped. A base data field contributes only
        /// "KEY.DISPLAY"; e.g. key FSupplierId with display field FName gives "FSUPPLIERID.FNAME",
        /// and no bare "FSUPPLIERID".
        /// </summary>
        public List<string> CreateSelectFieldKeys(List<Field> fields) {
            // 获取的变量即需要选择字段用于预警条件控制，变量即参数变量
            var result = new List<string>();
            if(ListUtils.IsEmpty(fields)) {
                return result;
            }
            string filedName;
            foreach(var filed in fields) {
                filedName = filed.Key;
                if(filed is BaseDataField) {
                    var baseDataField = filed as BaseDataField;
                    filedName = filedName + "." + baseDataField.SrcDisplayFieldName;
                }
                if(!result.Contains(filedName.ToUpperInvariant())) {
                    result.Add(filedName.ToUpperInvariant());
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Rewrites brace placeholders of the form entity-key.field-name into the matching select
        /// field's FullFieldName and registers that field's entity table. strFilterString and
        /// sqlBuilderParameter.SelectEntityTables must both be non-null.
        /// </summary>
        public static string FormatFilterString(string strFilterString, QueryInfo queryInfo, SqlBuilderParameter sqlBuilderParameter) {
            //提取匹配FitlerString的  {  } 中间的内容
            var matchClause = new List<string>();
            // Matches are collected from a trimmed copy, while the replacements below act on the
            // untrimmed string. The dot in the pattern is unescaped, so any single character
            // between the two word runs matches, and repeated tokens are collected each time.
            var match = Regex.Match(strFilterString.Trim(), @"{\w+.\w+}");
            if(match.Success) {
                for(; match.Success; match = match.NextMatch()) {
                    matchClause.Add(match.Value);
                }
            }

            if(matchClause.Count > 0) {
                foreach(var clause in matchClause) {
                    // Both sides are upper-cased before comparing, so placeholder case does not
                    // matter; e.g. "{fentity.fqty}" matches a field with entity key "FEntity" and
                    // field name "FQty". Fields without an entity table never match.
                    var queryField = queryInfo.SelectFields
                        .Where(o => o.EntityTable != null && string.Format("{0}{1}.{2}{3}", "{", o.EntityTable.Key.ToUpperInvariant(), o.FieldName.ToUpperInvariant(), "}") == clause.ToUpperInvariant()).ToList();

                    if(queryField.Count > 0 && queryField.First() != null) {
                        // string.Replace swaps every occurrence of the exact token text, so a
                        // repeated token is fully handled on its first pass. Only the first
                        // matching field is used, and tokens without a match are left in the
                        // string as written.
                        strFilterString = strFilterString.Replace(clause, queryField.First().FullFieldName);
                        //添加相应的表至Query实体列表中
                        var listTables = sqlBuilderParameter.SelectEntityTables.Where(o => o.Key == queryField.First().EntityTable.Key).ToList();
                        // The table is added only when no table with the same key is already
                        // listed.
                        if(listTables.Count == 0) {
                            sqlBuilderParameter.SelectEntityTables.Add(queryField.First().EntityTable); //数据库中目前会同时存在SAL_SaleOrderEntry 和 SAL_SaleOrder两个表
                        }
                    }
                }
            }
            return strFilterString;
        }

        /// <summary>
        /// 获取实体的主键
        /// </summary>
        /// <param name="queryInfo"></param>
        /// <param name="entitys"></param>
        /// <returns></returns>
        protected List<string> GetEntityPkFieldName(QueryInfo queryInfo, List<EntityTable> entitys) {
            var result = new List<string>();
            foreach(var entity in entitys) {
                // The candidate key is "EntityKey_EntryPkFieldName". When a select field matches
                // it ignoring case, that field's own Key spelling is returned. Tables with no such
                // select field contribute nothing.
                var pkFieldName = string.Format("{0}_{1}", entity.Key, entity.EntryPkFieldName);
                var selectField = queryInfo.SelectFields.FirstOrDefault(c => StringUtils.EqualsIgnoreCase(c.Key, pkFieldName));
                if(selectField != null) {
                    if(!result.Any(c => StringUtils.EqualsIgnoreCase(c, selectField.Key))) {
                        result.Add(selectField.Key);
                    }
                }
            }
            return result;
        }
    }
}
#region  老方式
namespace Kingdee.BOS.App.Core.Warn {
    /// <summary>
    /// 
    /// 预警解析上下文
    /// 预警解析方案时，实际这个是一个大对象，将方案解析期间使用的大多数数据放在这里
    /// 暴露到这个地步，说明设计方案是存在问题的。
    /// </summary>
    [Obsolete]
    class ObsoleteParsingContext {
        /// <summary>
        /// Backing fields for the lazily computed properties below; a null nullable bool means the
        /// value has not been computed yet.
        /// </summary>
        private QueryInfo _warnDataSourcequeryInfo;
        private AfterWarnConditionParseArgs _wcParseArg;
        private bool? _isAuthorizationControl;
        private bool? _isReportDataSource;

        /// <summary>
        /// Only these three collections are initialised; every other property starts out null.
        /// </summary>
        public ObsoleteParsingContext() {
            WarnDataFiledKeyValues = new List<string>();
            MergeTitleInfo = new MergeTitleInfo();
            WarnSendMessageCollection = new WarnSendMessageCollection();
        }

        /// <summary>
        /// Business info and both metadata objects are copied from the solution data.
        /// WarnDataSourceQueryInfo, WarnDataSourceBusinessInfo, WarnSolutionBusinessInfo and
        /// IsReportDataSource read this metadata, so they throw on an instance made with the
        /// parameterless constructor.
        /// </summary>
        public ObsoleteParsingContext(Context context, WarnSoultionData warnSoultionData, WarnMessage warnMessage, WarnSchedule warnSchedule) : this() {
            this.Context = context;
            this.WarnSoultionData = warnSoultionData;
            this.WarnMessage = warnMessage;
            this.WarnSchedule = warnSchedule;
            this.WarnObjectBusinessInfo = warnSoultionData.DataObjectBusinessInfo;
            this.WarnSolutionMetadata = warnSoultionData.SolutionFormMetadata;
            this.WarnDataSourceMetadata = warnSoultionData.DataSourceFormMetadata;
        }

        /// <summary>
        /// 预警信息
        /// </summary>
        public WarnMessage WarnMessage {
            get;
            private set;
        }

        /// <summary>
        /// 预警发送消息集合
        /// </summary>
        public WarnSendMessageCollection WarnSendMessageCollection {
            get;
            private set;
        }

        /// <summary>
        /// 预警方案的查询信息
        /// </summary>
        public QueryInfo WarnDataSourceQueryInfo {
            get {
                // Built once from the data source business info and then reused, so later metadata
                // changes are not reflected.
                if(_warnDataSourcequeryInfo == null) {
                    _warnDataSourcequeryInfo = new QueryInfo(WarnDataSourceBusinessInfo);

                }
                return _warnDataSourcequeryInfo;
            }
        }

        public AfterWarnConditionParseArgs WcParseArgs {
            get {
                // The argument type is chosen by IsReportDataSource, and the args capture
                // WarnCondition as it is at first read. WarnCondition must therefore be set before
                // the first access, because later assignments do not reach the cached args.
                if(_wcParseArg == null) {
                    if(!IsReportDataSource) {
                        _wcParseArg = new AfterInvoiceWarnConditionParseArgs(WarnCondition, WarnSoultionData, Context);
                    } else {
                        _wcParseArg = new AfterRptWarnConditionParseArgs(WarnCondition, WarnSoultionData, Context);
                    }
                }
                return _wcParseArg;
            }
        }
        /// <summary>
        /// 预警条件
        /// </summary>
        public WarnCondition WarnCondition {
            get;
            set;
        }
        /// <summary>
        /// 轻应用配置
        /// </summary>
        public WarnLightAppSetting WarnLightAppSetting {
            get;
            set;
        }

        /// <summary>
        /// 预警方案的动态属性
        /// </summary>
        public DynamicObject WarnSolutionDynamicData {
            get;
            set;
        }

        /// <summary>
        /// 权限控制
        /// </summary>
        public bool IsAuthorizationControl {
            get {
                if(!_isAuthorizationControl.HasValue) {
                    // A missing or null AuthSeparated value counts as false. The result is cached,
                    // so later changes to the message setting are not seen. WarnMessage and its
                    // MessageSetting must be non-null.
                    if(WarnMessage.MessageSetting.WarnMessageSetDataObject["AuthSeparated"] != null) {
                        _isAuthorizationControl = (bool)WarnMessage.MessageSetting.WarnMessageSetDataObject["AuthSeparated"];
                    } else {
                        _isAuthorizationControl = false;
                    }
                }
                return _isAuthorizationControl.Value;
            }
        }
        /// <summary>
        /// 执行上下文
        /// </summary>
        public Context Context {
            get;
            private set;
        }

        /// <summary>
        /// 预警方案解决方案
        /// </summary>
        public WarnSoultionData WarnSoultionData {
            get;
            private set;
        }

        /// <summary>
        /// 预警计划对象
        /// </summary>
        public WarnSchedule WarnSchedule {
            get;
            private set;
        }

        /// <summary>
        /// 预警对象的业务数据
        /// </summary>
        public BusinessInfo WarnObjectBusinessInfo {
            get;
            private set;
        }


        /// <summary>
        /// 预警数据源的业务数据
        /// </summary>
        public BusinessInfo WarnDataSourceBusinessInfo {
            get {
                return WarnDataSourceMetadata.BusinessInfo;
            }
        }

        /// <summary>
        /// 预警数据源中的组织字段（用于控制按单据类型控制权限）
        /// </summary>
        public Field DataSourceOrgField {
            get;
            set;
        }

        /// <summary>
        /// 预警方案的业务数据
        /// </summary>
        public BusinessInfo WarnSolutionBusinessInfo {
            get {
                return WarnSolutionMetadata.BusinessInfo;
            }
        }

        /// <summary>
        /// 合并标题配置
        /// </summary>
        public MergeTitleInfo MergeTitleInfo {
            get;
            private set;
        }

        /// <summary>
        /// 预警数据源的元数据
        /// </summary>
        public FormMetadata WarnDataSourceMetadata {
            get;
            private set;
        }

        /// <summary>
        /// 预警方案的元数据
        /// </summary>
        public FormMetadata WarnSolutionMetadata {
            get;
            private set;
        }

        /// <summary>
        /// 预警数据源过滤参数
        /// </summary>
        public WarnDataFilterParameter WarnDataFilterParameter {
            get;
            set;
        }

        /// <summary>
        /// 预警数据源中的合并行过滤器
        /// </summary>
        public List<string> WarnDataFiledKeyValues {
            get;
            set;
        }

        /// <summary>
        /// 是否报表数据源
        /// </summary>
        public bool IsReportDataSource {
            get {
                if(!_isReportDataSource.HasValue) {
                    // True exactly when the data source form's ElementType equals 900. It is
                    // computed once and cached.
                    _isReportDataSource = WarnDataSourceMetadata.BusinessInfo.GetForm().ElementType == 900;
                }
                return _isReportDataSource.Value;
            }
        }

        /// <summary>
        /// 变量值读取接口
        /// </summary>
        public IVariableValueReader VariableValueReader {
            get;
            set;
        }

        /// <summary>
        /// 子流程接收人
        /// </summary>
        public List<Kingdee.BOS.WorkflowMember.IMember> ReceiverMembers { get; set; }
    }
}
#endregion

/*
 * Loads the source rows for a draw. Inside a session scope it queries the source bill through
 * ConvertQueryService with the filter from the filter step, plus a primary-key parameter when one
 * is given. An empty result stops the conversion with a validation exception. The rows are then
 * ordered by ConvertHelper using the rule, entry keys, field aliases and selected list rows, and
 * plug-ins may replace the collection before it is output.
 */
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.Const;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App.Core.Query;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyDraw
{
    /// <summary>
    /// 获取下推源数据
    /// </summary>
    public sealed class GetDrawSourceDataAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        [InputProperty]
        public Context Context { get; set; }

        [InputProperty]
        public OperateOption Option { get; set; }

        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }

        /// <summary>
        /// Passed to both the sorting helper and the plug-in event, so the aliases must match the
        /// column names the query returns.
        /// </summary>
        [InputProperty]
        public Dictionary<string, string> DicFieldAlias { get; set; }

        [InputProperty]
        public QueryBuilderParemeter QueryBuilderParemeter { get; set; }

        [InputProperty]
        public ConvertPlugInProxy EventProxy { get; set; }

        /// <summary>
        /// 条件动态参数 如：WXSalOrder.id = #P0Value
        /// </summary>
        [InputProperty]
        public SqlParam SqlParamPKValues { get; set; }

        /// <summary>
        /// 列表界面选中的源单行
        /// 选中的源单行可能相同
        /// </summary>
        [InputProperty]
        public IEnumerable<ListSelectedRow> SelectedRows { get; set; }

        /// <summary>
        /// 转换规则中明细实体叫什么名字
        /// </summary>
        [InputProperty]
        public string SourceEntryKey
        {
            get;
            set;
        }

        /// <summary>
        /// 转换规则中二级明细实体叫什么名字
        /// </summary>
        [InputProperty]
        public string SourceSubEntryKey
        {
            get;
            set;
        }

        /// <summary>
        /// 获取下推的源数据结果
        /// </summary>
        [OutputProperty]
        public DynamicObjectCollection SourceData { get; set; }

        /// <summary>
        /// 转换子业务对象中关联表
        /// </summary>
        [OutputProperty]
        public ConvertTakeDataInfo ConvertTakeData { get; set; }

        public override void Do()
        {
            // The query, sorting and plug-in event all run inside this scope, and using disposes
            // it even when the validation exception is thrown.
            using (new SessionScope())
            {
                IQueryService _QueryService = new ConvertQueryService(EventProxy, SourceBusinessInfo);

                DynamicObjectCollection _Collection;
                if (SqlParamPKValues != null)
                {
                    // The primary-key parameter is sent as a one-element list, matching a
                    // placeholder in the filter such as the one in the property comment.
                    _Collection = _QueryService.GetDynamicObjectCollection(Context, QueryBuilderParemeter, new List<SqlParam>() { SqlParamPKValues });
                }
                else
                {
                    // With no key parameter, null is passed and the filter must carry no parameter
                    // placeholders.
                    _Collection = _QueryService.GetDynamicObjectCollection(Context, QueryBuilderParemeter,null);
                }

                // An empty result stops the conversion before sorting or plug-ins run.
                if (_Collection.Count == 0)
                {
                    string title = ResManager.LoadKDString("不符合选单条件", "002002030007744", SubSystemType.PMAR);
                    string messages = ResManager.LoadKDString("没有符合条件的源单数据！", "002002030001801", SubSystemType.PMAR);
                    throw new KDExceptionValidate("convert", title, messages);
                }

                // Sorting uses both the entry and sub-entry keys, so rows come out ordered to fit
                // the entry and sub-entry grouping that later steps build.
                DynamicObjectCollection _SortSourceData = ConvertHelper.SortSourceData(Option, Configuration.Rule, SourceBusinessInfo, SourceEntryKey, SourceSubEntryKey, DicFieldAlias,
                                                                                       SelectedRows, _Collection);
                GetDrawSourceDataEventArgs eventArgs = new GetDrawSourceDataEventArgs(Context, SourceBusinessInfo, _SortSourceData) { DicFieldAlias = DicFieldAlias };
                eventArgs.QueryBuilderParemeter = QueryBuilderParemeter; //快捷菜单下推没有获取到sql条件
                eventArgs.SqlParamPKValues = SqlParamPKValues;
                // The emptiness check ran before this event, so whatever collection the plug-in
                // leaves is output as is.
                EventProxy.FireOnGetDrawSourceData(eventArgs);
                _SortSourceData = eventArgs.SourceData;

                // Assigned only at the end, after the plug-in event, so later steps receive the
                // plug-in's collection.
                SourceData = _SortSourceData;
            }
        }

    }
}

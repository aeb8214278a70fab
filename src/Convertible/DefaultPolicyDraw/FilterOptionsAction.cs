/*
 * Builds the source query filter for a draw. The field maps flagged as filters are turned into a
 * SQL filter by FilterOptionCommon, using the target data and both bills' metadata. Plug-ins may
 * then rewrite the filter text before the parameter is published for the source-data query step.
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
using System.Linq;
using Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.App.Core.Query;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicyDraw
{
    /// <summary>
    /// 生成过滤条件表达式
    /// </summary>
    public sealed class FilterOptionsAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {
        [InputProperty]
        public DynamicObject TargetData { get; set; }

        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }

        [InputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }

        [InputProperty]
        public ConvertPlugInProxy EventProxy { get; set; }

        [OutputProperty]
        public QueryBuilderParemeter QueryBuilderParemeter { get; set; }

        public override void Do()
        {
            // Only maps whose IsFilter is true take part; an empty selection is still passed to
            // BuildFilterSQL.
            IEnumerable<FieldMapElement> _FilterFieldMaps = from t in Configuration.FieldMaps where t.IsFilter == true select t;
            FilterOptionCommon _FilterOptions = new FilterOptionCommon(TargetData, SourceBusinessInfo, TargetBusinessInfo);
            QueryBuilderParemeter _QueryBuilderParemeter = _FilterOptions.BuildFilterSQL(_FilterFieldMaps);

            // 触发 ParseFilterOptions 事件
            ParseFilterOptionsEventArgs _ParseFilterOptionsEventArgs = new ParseFilterOptionsEventArgs(TargetData, SourceBusinessInfo, TargetBusinessInfo, _QueryBuilderParemeter.FilterClauseWihtKey);
            // Plug-ins receive the built clause and may narrow, widen or clear it through
            // FilterOptionsSQL.
            EventProxy.FireOnParseFilterOptions(_ParseFilterOptionsEventArgs);
            // Only the filter clause is replaced; every other part of the built parameter is kept
            // as BuildFilterSQL produced it.
            _QueryBuilderParemeter.FilterClauseWihtKey = _ParseFilterOptionsEventArgs.FilterOptionsSQL;

            // The output is assigned after the event so that the next step sees the plug-in's
            // filter.
            QueryBuilderParemeter = _QueryBuilderParemeter;
        }
    }
}

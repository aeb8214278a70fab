/*
 * Pipeline step that merges the filter text from the conversion rule into the query parameters.
 * ConvertFilter is joined to FilterClauseWihtKey with AND through StringUtils.JoinFilterString,
 * and the updated QueryBuilderParemeter is both input and output, so it must be non-null before
 * Do.
 */
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.App.Core.Validation;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Log;

namespace Kingdee.BOS.App.Core.Convertible.FilterPolicy
{
    /// <summary>
    /// 增加抽单过滤
    /// </summary>
    public sealed class AddDrawFilter : ConvertLogicalUnit<ConvertFilterPolicyElement>
    {
        #region 输入

        /// <summary>
        /// 执行转换服务上下文
        /// </summary>
        [InputProperty]
        public Context Context { get; set; }

        /// <summary>
        /// 转化规则中的过滤条件
        /// </summary>
        [InputProperty]
        public string ConvertFilter { get; set; }

        #endregion

        #region 输出

        /// <summary>
        /// 查询参数
        /// </summary>
        [InputProperty, OutputProperty]
        public QueryBuilderParemeter QueryBuilderParemeter { get; set; }

        #endregion

        #region Do

        public override void Do()
        {
            //将规则中的过滤条件与查询条件合并
            this.QueryBuilderParemeter.FilterClauseWihtKey = Kingdee.BOS.Util.StringUtils.JoinFilterString(QueryBuilderParemeter.FilterClauseWihtKey, ConvertFilter, "AND");
        }

        #endregion
    }
}

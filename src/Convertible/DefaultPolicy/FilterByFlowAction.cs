/*
 * Narrows the source records that a push may select to those whose business flow field is blank or
 * names one of the flow charts in DictFlows. Do calls BuildFilterByRule, which finds the flow
 * field on the configured source entry and ORs one equality clause per flow onto a blank-value
 * clause. Do then ANDs the result onto QueryBuilderParemeter.FilterClauseWihtKey and records a
 * FilterDescription in FilterDescList, so both of those inputs must be non-null. No filter is
 * added when the rule allows free push, when the entry is missing, or when the entry has no flow
 * field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.Metadata.EntityElement;
namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicy
{
    /// <summary>
    /// 根据转换规则过滤数据
    /// </summary>
    public sealed class FilterByFlowAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
    {

        [InputProperty]
        public Context Context { get; set; }

        /// <summary>
        /// 转换规则
        /// </summary>
        [InputProperty]
        public ConvertRuleElement Rule { get; set; }

        [InputProperty]
        public BusinessInfo SourceBusinessInfo { get; set; }

        [InputProperty]
        public BusinessInfo TargetBusinessInfo { get; set; }

        [InputProperty]
        public ConvertPlugInProxy EventProxy { get; set; }


        /// <summary>
        /// 查询参数
        /// </summary>
        [InputProperty, OutputProperty]
        public QueryBuilderParemeter QueryBuilderParemeter { get; set; }

        /// <summary>
        /// 过滤描述
        /// </summary>
        [InputProperty, OutputProperty]
        public List<FilterDescription> FilterDescList { get; set; }

        /// <summary>
        /// 是否执行过转换规则过滤
        /// </summary>
        [OutputProperty]
        public bool AfterFilterByFlow { get; set; }

        /// <summary>
        /// Flow charts keyed by FlowElement; only the keys' Id and Name are read here, and a null
        /// or empty dictionary leaves only blank flow values allowed.
        /// </summary>
        [InputProperty]
        public Dictionary<FlowElement, List<LineElement>> DictFlows { get; set; }

        public override void Do()
        {
            // Set before any checks, so callers see true even when no filter ends up being added.
            AfterFilterByFlow = true;
            string filter = string.Empty;
            string filterDesc = string.Empty;
            // filterDesc receives the text shown to the user, while the return value is the SQL
            // clause itself.
            filter = BuildFilterByRule(out filterDesc);
            if (string.IsNullOrWhiteSpace(filter))
                return;

            // Wrapping the clause in parentheses in BuildFilterByRule keeps its ORs from binding
            // with conditions that are already present when it is ANDed on.
            if (string.IsNullOrWhiteSpace(QueryBuilderParemeter.FilterClauseWihtKey))
                QueryBuilderParemeter.FilterClauseWihtKey = filter;
            else
                QueryBuilderParemeter.FilterClauseWihtKey += " and " + filter;


            #region 拼装显示字符串
            string desc = ResManager.LoadKDString("受限于业务流程图", "002002030024375", SubSystemType.CONVERT);
            // The clause is recorded with FilterModel.GetFilterRecords, alongside the localized
            // source label and the description built for it.
            FilterDescription fDesc = new FilterDescription(desc, filter, filterDesc, FilterModel.GetFilterRecords);
            FilterDescList.Add(fDesc);
            #endregion
        }
        /// <summary>
        /// 按单据过滤下推
        /// </summary>
        /// <returns></returns>
        private string BuildFilterByRule(out string filterDesc)
        {
            string sFilter = string.Empty;
            filterDesc = string.Empty;

            // 不受流程图限制的，则不过滤
            if (Rule.FreePush)
                return sFilter;

            // The entry is looked up by the configured source entry key; a missing entry means
            // there is nothing to filter.
            Entity entity = SourceBusinessInfo.GetEntity(Configuration.SourceEntryKey);
            if (entity == null)
                return sFilter;

            // 源表单没有流程字段，则不需过滤
            BusinessFlowField bfField = entity.Fields.FirstOrDefault(item => item is BusinessFlowField) as BusinessFlowField;
            if (bfField == null)
                return sFilter;

            StringBuilder sb = new StringBuilder();
            StringBuilder sbdesc = new StringBuilder();
            sb.Append("(");
            // The blank-value clause always comes first, so records whose flow field is empty or a
            // single space always pass this filter.
            sb.Append(BuildFilterByFlowId(bfField, string.Empty));
            // With no flow charts the clause stays blank-only, and the description explains that
            // no route leads to the target form.
            if (DictFlows == null || DictFlows.Count == 0)
            {
                string desc = ResManager.LoadKDString("上游单据所选的业务流程图，没有到目标单据的路线，不允许下推", "002002030026211", SubSystemType.CONVERT);
                sbdesc.AppendFormat(desc);
            }
            List<string> ids = new List<string>();
            // The localized label for the empty value heads the list of allowed values, to match
            // the blank-value clause.
            ids.Add(ResManager.LoadKDString("空值", "002002030025294", SubSystemType.CONVERT));
            foreach (var item in DictFlows ?? new Dictionary<FlowElement, List<LineElement>>())
            {
                // For flows "A" and "B" on field key K the result is "( (K = '' OR K = ' ') OR K =
                // 'A'  OR K = 'B' )".
                sb.Append("OR").Append(this.BuildFilterByFlowId(bfField, item.Key.Id));
                // Falls back to the flow Id when it has no name; the Contains check keeps repeated
                // names from being listed twice.
                string name = item.Key.Name == null ? item.Key.Id : item.Key.Name.ToString();
                if (!ids.Contains(name))
                    ids.Add(name);
            }
            sb.Append(")");

            sFilter = sb.ToString();

            // The list of allowed values is only described when at least one flow exists;
            // otherwise the no-route message set earlier stands.
            if (DictFlows != null && DictFlows.Count > 0)
            {
                string desc = ResManager.LoadKDString("业务流程字段的值，必须是如下值之一：", "002002030025295", SubSystemType.CONVERT);
                sbdesc.Append(desc).Append(String.Join(", ", ids));
            }

            filterDesc = sbdesc.ToString();
            return sFilter;
        }

        private string BuildFilterByFlowId(BusinessFlowField bfField, string flowId)
        {
            string filter = string.Empty;
            // A null, empty or whitespace flowId yields the blank-value test instead of an
            // equality test.
            if (string.IsNullOrWhiteSpace(flowId))
            {
                // 空值视同  相当于空字符串，或空字符串
                filter = string.Format(" ({0} = '' OR {0} = ' ') ", bfField.Key);
            }
            else
            {
                // Single quotes in the id are doubled so that the value stays inside its SQL
                // string literal, for example O'K becomes 'O''K'.
                filter = string.Format(" {0} = '{1}' ", bfField.Key, flowId.Replace("'", "''"));
            }
            return filter;
        }


    }
}

/*
 * Looks up the flow charts that link the source form to the target form and exposes them as
 * DictFlows, which has the same name and type as the input FilterByFlowAction reads. Context,
 * SourceBusinessInfo and TargetBusinessInfo must be set before Do runs; Rule and EventProxy are
 * declared as inputs but not read here.
 */
using System.Collections.Generic;
using System.Data;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.ConvertElement;
using Kingdee.BOS.Core.BusinessPolicyModel;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.BusinessFlow;
namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicy
{
    /// <summary>
    /// 根据业务数据取业务流程图
    /// </summary>
    public sealed class InitBusinessFlowAction : ConvertLogicalUnit<DefaultConvertPolicyElement>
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


        [OutputProperty]
        public Dictionary<FlowElement, List<LineElement>> DictFlows { get; set; }

        public override void Do()
        {
            // Replaces any previous value, so each call reflects only the current pair of forms.
            DictFlows = ReadSourceLinkToMeFlows();
        }

        /// <summary>
        /// 取【链接到】【目标单据】的流程图ID列表
        /// </summary>
        /// <returns></returns>
        private Dictionary<FlowElement, List<LineElement>> ReadSourceLinkToMeFlows()
        {
            Dictionary<FlowElement, List<LineElement>> flowIds = null;
            // The service is created per call from the current Context and is queried by the form
            // Ids of both business infos.
            ConvertMetaDataService service = new ConvertMetaDataService(this.Context);
            flowIds = service.ReadALinkToBFlows(SourceBusinessInfo.GetForm().Id, TargetBusinessInfo.GetForm().Id);
            // A null reply becomes an empty dictionary, so later steps receive a non-null map even
            // when no flow links the two forms.
            if (flowIds == null)
                return new Dictionary<FlowElement, List<LineElement>>();

            return flowIds;
        }






    }
}

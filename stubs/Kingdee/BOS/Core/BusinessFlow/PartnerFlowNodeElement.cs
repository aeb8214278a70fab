// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.PartnerFlowNodeElement: a flow-chart node standing for another business flow (a subflow).
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow
{
    [DataEntityType]
    public class PartnerFlowNodeElement : NodeElement
    {
        [SimpleProperty]
        public string BusinessFlowId { get; set; }

        public override string GetKey()
        {
            return this.BusinessFlowId;
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BusinessFlowTrackerAmount: a view of an amount carried along a flow route (source field, target field, amount).
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class BusinessFlowTrackerAmount : BusinessFlowInstanceAmount
    {
        public BusinessFlowTrackerAmount(DynamicObject obj)
            : base(obj)
        {
        }
    }
}

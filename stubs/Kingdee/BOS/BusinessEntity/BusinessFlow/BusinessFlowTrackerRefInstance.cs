// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BusinessFlowTrackerRefInstance: the flow instance a route read with it belongs to.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class BusinessFlowTrackerRefInstance : BusinessFlowInstance
    {
        public BusinessFlowTrackerRefInstance(DynamicObject obj)
            : base(obj)
        {
        }
    }
}

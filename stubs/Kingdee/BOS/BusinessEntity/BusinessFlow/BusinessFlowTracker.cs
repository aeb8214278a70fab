// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BusinessFlowTracker: a view of a flow route read with its instance: the source row, the target row, the line and the carried amounts.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class BusinessFlowTracker : BusinessFlowInstanceEntity
    {
        public BusinessFlowTracker(DynamicObject obj)
            : base(obj)
        {
        }

        // The instance read with the route (its data object), if any.
        public BusinessFlowTrackerRefInstance Instance
        {
            get
            {
                DynamicObject instance = this.DataEntity["Instance"] as DynamicObject;
                return instance == null ? null : new BusinessFlowTrackerRefInstance(instance);
            }
            set { this.DataEntity["Instance"] = value == null ? null : value.DataEntity; }
        }

        public string SourceCId
        {
            get { return this.SourceTableName + "," + this.SourceId; }
        }

        public string TargetCId
        {
            get { return this.TargetTableName + "," + this.TargetId; }
        }

    }
}

// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BusinessFlowTracker: a view of a flow route read with its instance: the source row, the target row, the line and the carried amounts.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class BusinessFlowTracker : DynamicObjectView
    {
        public BusinessFlowTracker(DynamicObject obj)
            : base(obj)
        {
        }

        public string Id
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "Id"); }
            set { this.DataEntity["Id"] = value; }
        }

        public string InstanceId
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "InstanceId"); }
            set { this.DataEntity["InstanceId"] = value; }
        }

        public int LineId
        {
            get { return BusinessFlowView.Get<int>(this.DataEntity, "LineId"); }
            set { this.DataEntity["LineId"] = value; }
        }

        public string SourceTableName
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "SourceTableName"); }
            set { this.DataEntity["SourceTableName"] = value; }
        }

        public long SourceId
        {
            get { return BusinessFlowView.Get<long>(this.DataEntity, "SourceId"); }
            set { this.DataEntity["SourceId"] = value; }
        }

        public string TargetTableName
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "TargetTableName"); }
            set { this.DataEntity["TargetTableName"] = value; }
        }

        public long TargetId
        {
            get { return BusinessFlowView.Get<long>(this.DataEntity, "TargetId"); }
            set { this.DataEntity["TargetId"] = value; }
        }

        public bool FirstNode
        {
            get { return BusinessFlowView.Get<bool>(this.DataEntity, "FirstNode"); }
            set { this.DataEntity["FirstNode"] = value; }
        }

        public System.DateTime CreateTime
        {
            get { return BusinessFlowView.Get<System.DateTime>(this.DataEntity, "CreateTime"); }
            set { this.DataEntity["CreateTime"] = value; }
        }

        public DynamicObjectCollection AmountEntity
        {
            get { return (DynamicObjectCollection)this.DataEntity["AmountEntity"]; }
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

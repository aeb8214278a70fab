// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BusinessFlowInstanceEntity: a view of a route of a flow instance: the source row, the target row and the line.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class BusinessFlowInstanceEntity : DynamicObjectView
    {
        public BusinessFlowInstanceEntity(DynamicObject obj)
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
            get { return (DynamicObjectCollection)this.DataEntity["Amount"]; }
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BusinessFlowTrackerAmount: a view of an amount carried along a flow route (source field, target field, amount).
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class BusinessFlowTrackerAmount : DynamicObjectView
    {
        public BusinessFlowTrackerAmount(DynamicObject obj)
            : base(obj)
        {
        }

        public string Id
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "Id"); }
            set { this.DataEntity["Id"] = value; }
        }

        public string SourceField
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "SourceField"); }
            set { this.DataEntity["SourceField"] = value; }
        }

        public string TargetField
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "TargetField"); }
            set { this.DataEntity["TargetField"] = value; }
        }

        public decimal Amount
        {
            get { return BusinessFlowView.Get<decimal>(this.DataEntity, "Amount"); }
            set { this.DataEntity["Amount"] = value; }
        }

        public System.DateTime CreateTime
        {
            get { return BusinessFlowView.Get<System.DateTime>(this.DataEntity, "CreateTime"); }
            set { this.DataEntity["CreateTime"] = value; }
        }
    }
}

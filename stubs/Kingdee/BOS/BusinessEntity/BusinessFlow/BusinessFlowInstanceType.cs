// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BusinessFlowInstanceType: the data type of a flow instance (table T_BF_Instance) with its routes (EntityType) and their amounts.
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class BusinessFlowInstanceType : DynamicObjectType
    {
        public BusinessFlowInstanceType(string tableName, string entryTableName, string amountTableName)
            : base(tableName, null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = tableName })
        {
            Register(this);
            this.EntityType = new BusinessFlowTrackerType(tableName, entryTableName, amountTableName);
            this.RegisterCollectionProperty("Entity", this.EntityType);
        }

        public BusinessFlowTrackerType EntityType { get; private set; }

        // The columns of an instance, shared with the instance a route refers to.
        internal static void Register(DynamicObjectType dt)
        {
            BusinessFlowView.Column(dt, "Id", typeof(string), "FInstanceId", true);
            BusinessFlowView.Column(dt, "FlowId", typeof(string), "FFlowId");
            BusinessFlowView.Column(dt, "SourceId", typeof(string), "FSourceId");
            BusinessFlowView.Column(dt, "MasterId", typeof(string), "FMasterId");
            BusinessFlowView.Column(dt, "Status", typeof(string), "FStatus");
            BusinessFlowView.Column(dt, "FirstFormId", typeof(string), "FFirstFormId");
            BusinessFlowView.Column(dt, "FirstBillId", typeof(long), "FFirstBillId");
            BusinessFlowView.Column(dt, "FirstBillNo", typeof(string), "FFirstBillNo");
            BusinessFlowView.Column(dt, "StartTime", typeof(string), "FStartTime");
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BusinessFlowTrackerAmountType: the data type of an amount carried along a flow route (table T_BF_InstanceAmount).
using System;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class BusinessFlowTrackerAmountType : DynamicObjectType
    {
        public BusinessFlowTrackerAmountType(string tableName)
            : base(tableName, null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = tableName })
        {
            BusinessFlowView.Column(this, "Id", typeof(string), "FDetailId", true);
            BusinessFlowView.Column(this, "RouteId", typeof(string), "FRouteId");
            BusinessFlowView.Column(this, "SourceField", typeof(string), "FSourceField");
            BusinessFlowView.Column(this, "TargetField", typeof(string), "FTargetField");
            BusinessFlowView.Column(this, "Amount", typeof(decimal), "FAmount");
            BusinessFlowView.Column(this, "CreateTime", typeof(DateTime), "FCreateTime");
        }
    }
}

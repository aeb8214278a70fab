// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BusinessFlowTrackerType: the data type of a flow route (a row of the instance entry table: source row, target row, line) with its carried amounts.
using System;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class BusinessFlowTrackerType : DynamicObjectType
    {
        public BusinessFlowTrackerType(string tableName, string entryTableName, string amountTableName)
            : base(entryTableName, null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = entryTableName })
        {
            Register(this);
            // The instance the route belongs to, read by its id (InstanceId).
            DynamicObjectType instanceType = new DynamicObjectType(tableName, null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = tableName });
            BusinessFlowInstanceType.Register(instanceType);
            this.RegisterComplexProperty("Instance", instanceType, false, new DbIgnoreAttribute());
            this.AmountEntityType = new BusinessFlowTrackerAmountType(amountTableName);
            this.RegisterCollectionProperty("Amount", this.AmountEntityType);
        }

        public BusinessFlowTrackerAmountType AmountEntityType { get; private set; }

        // The columns of a route row, shared with the entry type of an instance.
        internal static void Register(DynamicObjectType dt)
        {
            BusinessFlowView.Column(dt, "Id", typeof(string), "FRouteId", true);
            dt.RegisterSimpleProperty("InstanceId", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FInstanceId" }, new ReferenceAttribute("Instance"));
            BusinessFlowView.Column(dt, "LineId", typeof(int), "FLineId");
            BusinessFlowView.Column(dt, "SourceTableName", typeof(string), "FSTableName");
            BusinessFlowView.Column(dt, "SourceId", typeof(long), "FSId");
            BusinessFlowView.Column(dt, "TargetTableName", typeof(string), "FTTableName");
            BusinessFlowView.Column(dt, "TargetId", typeof(long), "FTId");
            BusinessFlowView.Column(dt, "FirstNode", typeof(bool), "FFirstNode");
            BusinessFlowView.Column(dt, "CreateTime", typeof(DateTime), "FCreateTime");
            BusinessFlowView.Column(dt, "IsBreak", typeof(bool), "FIsBreak");
        }
    }
}

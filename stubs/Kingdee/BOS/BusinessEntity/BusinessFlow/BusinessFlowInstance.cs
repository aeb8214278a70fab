// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.BusinessFlowInstance: a view of a flow instance: its flow, first bill, status, routes; FirstNode is the route tree its routes make.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class BusinessFlowInstance : DynamicObjectView
    {
        public BusinessFlowInstance(DynamicObject obj)
            : base(obj)
        {
        }

        public string Id
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "Id"); }
            set { this.DataEntity["Id"] = value; }
        }

        public string FlowId
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "FlowId"); }
            set { this.DataEntity["FlowId"] = value; }
        }

        public string SourceId
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "SourceId"); }
            set { this.DataEntity["SourceId"] = value; }
        }

        public string MasterId
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "MasterId"); }
            set { this.DataEntity["MasterId"] = value; }
        }

        public string Status
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "Status"); }
            set { this.DataEntity["Status"] = value; }
        }

        public string FirstFormId
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "FirstFormId"); }
            set { this.DataEntity["FirstFormId"] = value; }
        }

        public long FirstBillId
        {
            get { return BusinessFlowView.Get<long>(this.DataEntity, "FirstBillId"); }
            set { this.DataEntity["FirstBillId"] = value; }
        }

        public string FirstBillNo
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "FirstBillNo"); }
            set { this.DataEntity["FirstBillNo"] = value; }
        }

        public string StartTime
        {
            get { return BusinessFlowView.Get<string>(this.DataEntity, "StartTime"); }
            set { this.DataEntity["StartTime"] = value; }
        }
        public DynamicObjectCollection Entity
        {
            get { return (DynamicObjectCollection)this.DataEntity["Entity"]; }
        }

        // The tree of the instance's routes, from its first node; null without a first node.
        public RouteTreeNode FirstNode
        {
            get { return RouteTreeNode.Build(this); }
        }

        // The rows where the instance's routes end (no route leaves them).
        public List<Id> SearchLastCIds()
        {
            List<BusinessFlowInstanceEntity> routes = new List<BusinessFlowInstanceEntity>();
            foreach (DynamicObject row in this.Entity)
            {
                routes.Add(new BusinessFlowInstanceEntity(row));
            }
            HashSet<string> sources = new HashSet<string>(routes.Where(r => !r.FirstNode).Select(r => r.SourceTableName + "," + r.SourceId));
            return routes.Where(r => !sources.Contains(r.TargetTableName + "," + r.TargetId))
                .Select(r => new Id(r.TargetTableName, r.TargetId)).Distinct().ToList();
        }

    }
}

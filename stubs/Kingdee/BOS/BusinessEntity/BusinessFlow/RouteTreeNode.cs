// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.RouteTreeNode: a bill row in the route tree of a flow instance, with the rows its routes lead to and the amounts carried into it.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class RouteTreeNode
    {
        public RouteTreeNode(Id id)
        {
            this.Id = id;
            this.ChildNodes = new List<RouteTreeNode>();
            this.SAmounts = new SAmounts();
            this.AllChildNodes = new List<RouteTreeNode>();
        }

        public Id Id { get; private set; }

        public string MasterId { get; set; }

        public RouteTreeNode ParentNode { get; set; }

        public List<RouteTreeNode> ChildNodes { get; private set; }

        // The amounts the route from the parent carried into this row.
        public SAmounts SAmounts { get; private set; }

        // The nodes of the subtree (filled by BuildNodeDictionary).
        public List<RouteTreeNode> AllChildNodes { get; private set; }

        // The tree an instance's routes make, from its first node; null without one.
        public static RouteTreeNode Build(BusinessFlowInstance instance)
        {
            List<BusinessFlowInstanceEntity> routes = instance.Entity.Select(r => new BusinessFlowInstanceEntity(r)).ToList();
            BusinessFlowInstanceEntity first = routes.FirstOrDefault(r => r.FirstNode);
            if (first == null)
            {
                return null;
            }
            RouteTreeNode root = new RouteTreeNode(new Id(first.TargetTableName, first.TargetId)) { MasterId = instance.MasterId };
            root.AddChildren(routes.Where(r => !r.FirstNode).ToList(), new HashSet<string> { root.Id.CId });
            return root;
        }

        private void AddChildren(List<BusinessFlowInstanceEntity> routes, HashSet<string> path)
        {
            foreach (BusinessFlowInstanceEntity route in routes.Where(r => r.SourceTableName == this.Id.Tbl && r.SourceId == this.Id.EId))
            {
                RouteTreeNode child = new RouteTreeNode(new Id(route.TargetTableName, route.TargetId)) { MasterId = this.MasterId, ParentNode = this };
                foreach (DynamicObject amountRow in route.AmountEntity)
                {
                    BusinessFlowInstanceAmount amount = new BusinessFlowInstanceAmount(amountRow);
                    child.SAmounts.Add(new SAmount { SFld = amount.SourceField, TFld = amount.TargetField, Val = amount.Amount });
                }
                this.ChildNodes.Add(child);
                if (path.Add(child.Id.CId))
                {
                    child.AddChildren(routes, path);
                    path.Remove(child.Id.CId);
                }
            }
        }

        public void BuildNodeDictionary()
        {
            List<RouteTreeNode> nodes = new List<RouteTreeNode>();
            this.SearchChildNodes(null, ref nodes);
            this.AllChildNodes.Clear();
            this.AllChildNodes.AddRange(nodes);
        }

        // Adds the rows of this subtree where no route leads on.
        public void SearchLastNodes(ref List<RouteTreeNode> result)
        {
            if (this.ChildNodes.Count == 0)
            {
                result.Add(this);
            }
            foreach (RouteTreeNode child in this.ChildNodes)
            {
                child.SearchLastNodes(ref result);
            }
        }

        // Adds the nodes of this subtree (itself included) that stand for the given row; a null
        // row adds them all.
        public void SearchChildNodes(Id id, ref List<RouteTreeNode> result)
        {
            if (id == null || this.Id.CId == id.CId)
            {
                result.Add(this);
            }
            foreach (RouteTreeNode child in this.ChildNodes)
            {
                child.SearchChildNodes(id, ref result);
            }
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.RouteTreeNodeReverse: a bill row seen upwards in the route trees: every occurrence of the row and the rows its amounts came from.
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public class RouteTreeNodeReverse
    {
        public RouteTreeNodeReverse(List<RouteTreeNode> nodes)
        {
            this.Nodes = nodes;
            this.Id = nodes[0].Id;
            this.SAmountList = nodes.SelectMany(n => n.SAmounts).ToList();
            this.ParentNodes = nodes.Where(n => n.ParentNode != null)
                .GroupBy(n => n.ParentNode.Id.CId)
                .Select(g => new RouteTreeNodeReverse(g.Select(n => n.ParentNode).ToList()))
                .ToList();
        }

        public Id Id { get; private set; }

        public List<RouteTreeNode> Nodes { get; private set; }

        public List<SAmount> SAmountList { get; private set; }

        public List<RouteTreeNodeReverse> ParentNodes { get; private set; }

        public decimal MaxAmount { get; set; }

        public bool HadRecordTakeAmount { get; set; }
    }
}

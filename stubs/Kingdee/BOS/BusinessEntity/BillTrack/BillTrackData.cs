// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BillTrack.BillTrackData: a bill track: its nodes and the links between them.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BillTrack
{
    public class BillTrackData : DynamicObject
    {
        private static readonly DynamicObjectType TrackType = new DynamicObjectType("BillTrackData");

        private BillTrackData()
            : base(TrackType)
        {
            this.Nodes = new NodeCollection(this);
            this.Links = new List<BillLink>();
        }

        public NodeCollection Nodes { get; private set; }

        public List<BillLink> Links { get; private set; }

        public static BillTrackData Create()
        {
            return new BillTrackData();
        }

        public BillNode AddNode(string formKey, string title, List<string> linkIds)
        {
            BillNode node = new BillNode { FormKey = formKey, Title = title, NodeState = NodeState.Normal };
            if (linkIds != null)
            {
                node.LinkIds.AddRange(linkIds);
            }
            this.Nodes.Add(node);
            return node;
        }

        // A node for rows reached by following linked copies of one table.
        public BillNode AddNodeLinkCopy(string formKey, string title, List<string> linkIds, string tableNumber)
        {
            BillNode node = this.AddNode(formKey, title, linkIds);
            node.IsLinkCopy = true;
            node.LinkEntry = tableNumber;
            return node;
        }

        // Null when no link runs from source to target.
        public BillLink GetLinkByNode(BillNode sourceNode, BillNode targetNode)
        {
            return this.Links.FirstOrDefault(l => l.SourceNode == sourceNode && l.TargetNode == targetNode);
        }

        public BillLink AddLink(BillNode sourceNode, BillNode targetNode)
        {
            BillLink link = new BillLink(sourceNode, targetNode);
            this.Links.Add(link);
            return link;
        }

        public BillLink AddLinkCopy(BillNode sourceNode, BillNode targetNode, List<string> linkIds)
        {
            BillLink link = this.AddLink(sourceNode, targetNode);
            link.IsLinkCopy = true;
            if (linkIds != null)
            {
                link.LinkIds.AddRange(linkIds);
            }
            return link;
        }

        // Nodes added to a track belong to it.
        public class NodeCollection : Collection<BillNode>
        {
            private readonly BillTrackData _owner;

            public NodeCollection(BillTrackData owner)
            {
                _owner = owner;
            }

            protected override void InsertItem(int index, BillNode item)
            {
                item.Parent = _owner;
                base.InsertItem(index, item);
            }
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BillTrack.BillNode: a form's bills in a bill track (a node of the track's graph).
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BillTrack
{
    public class BillNode : DynamicObject
    {
        private static readonly DynamicObjectType NodeType = new DynamicObjectType("BillNode");

        public BillNode()
            : base(NodeType)
        {
            this.Id = Guid.NewGuid().ToString();
            this.LinkIds = new List<string>();
            // A node starts with one route of no diagram, which tracing fills in (its table, or the routes of the form's trackers).
            this.NodeData = new List<StateRouteData> { new StateRouteData() };
        }

        public string Id { get; set; }

        public string FormKey { get; set; }

        public string Title { get; set; }

        public int NodeDirection { get; set; }

        public NodeState NodeState { get; set; }

        public bool CanExpand { get; set; }

        public bool IsLinkCopy { get; set; }

        public bool IsLock { get; set; }

        // Ids of the node's bills (or rows, for a linked copy).
        public List<string> LinkIds { get; set; }

        // The entity the node's links hang on.
        public string LinkEntry { get; set; }

        public string TrackUpDownLinkEntry { get; set; }

        public List<StateRouteData> NodeData { get; private set; }

        public new BillTrackData Parent
        {
            get { return base.Parent as BillTrackData; }
            set { base.Parent = value; }
        }

        // A route added to a node is still to be traced across its state diagram.
        public StateRouteData AddStateRouteData(string tableId, string stateKey, string stateTrackDiagramKey)
        {
            StateRouteData data = StateRouteData.Create(tableId, stateKey, stateTrackDiagramKey);
            data.IsCrossStateDiagram = true;
            // The blank route a node starts with is the one tracing fills in: it gives way to the first route added.
            this.NodeData.RemoveAll(r => r.TableId == null && r.StateKey == null && r.DataDetails.Count == 0);
            this.NodeData.Add(data);
            return data;
        }

        // Every node upstream of this one, by id.
        public Dictionary<string, BillNode> GetAllPreviousNodes()
        {
            Dictionary<string, BillNode> result = new Dictionary<string, BillNode>();
            Stack<BillNode> pending = new Stack<BillNode>();
            pending.Push(this);
            while (pending.Count > 0 && this.Parent != null)
            {
                BillNode node = pending.Pop();
                foreach (BillLink link in this.Parent.Links)
                {
                    if (link.TargetNode == node && link.SourceNode != null && !result.ContainsKey(link.SourceNode.Id))
                    {
                        result.Add(link.SourceNode.Id, link.SourceNode);
                        pending.Push(link.SourceNode);
                    }
                }
            }
            return result;
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BillTrack.BillLink: a link from a source node to a target node of a bill track, with the rows it carries.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.BillTrack
{
    [Serializable]
    public class BillLink
    {
        public BillLink(BillNode sourceNode, BillNode targetNode)
        {
            this.SourceNode = sourceNode;
            this.TargetNode = targetNode;
            this.LinkIds = new List<string>();
            this.LinkData = new List<StateRouteData>();
        }

        public BillNode SourceNode { get; private set; }

        public BillNode TargetNode { get; private set; }

        public bool IsLock { get; set; }

        public bool IsLinkCopy { get; set; }

        public List<string> LinkIds { get; set; }

        public List<StateRouteData> LinkData { get; private set; }

        public StateRouteData AddStateRouteData(string tableId, string stateKey, string stateTrackDiagramKey)
        {
            StateRouteData data = StateRouteData.Create(tableId, stateKey, stateTrackDiagramKey);
            this.LinkData.Add(data);
            return data;
        }
    }
}

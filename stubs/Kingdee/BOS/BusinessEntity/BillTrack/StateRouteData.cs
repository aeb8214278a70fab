// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BillTrack.StateRouteData: the rows of one table a node or link reaches in one state of a state diagram.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.BillTrack
{
    [Serializable]
    public class StateRouteData
    {
        public string TableId { get; set; }

        public string StateKey { get; set; }

        public string StateTrackDiagramKey { get; set; }

        public bool IsCrossStateDiagram { get; set; }

        public List<DataDetail> DataDetails { get; private set; } = new List<DataDetail>();

        public static StateRouteData Create(string tableId, string stateKey, string stateTrackDiagramKey)
        {
            return new StateRouteData { TableId = tableId, StateKey = stateKey, StateTrackDiagramKey = stateTrackDiagramKey };
        }

        public DataDetail AddDetail(string linkId, decimal amount, string linkCId, string sourceLinkCId = "0")
        {
            DataDetail detail = new DataDetail { LinkId = linkId, Amount = amount, LinkCId = linkCId, SourceLinkCId = sourceLinkCId };
            this.DataDetails.Add(detail);
            return detail;
        }
    }
}

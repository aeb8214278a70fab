// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BillTrack.NodeState: how far a node of a bill track has been worked out.
namespace Kingdee.BOS.BusinessEntity.BillTrack
{
    public enum NodeState
    {
        Init = 0,
        Normal = 1,
        Track = 2
    }
}

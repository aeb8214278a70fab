// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BillTrack.TrackDirection: which way a bill is tracked along its links (the values a node's direction takes).
namespace Kingdee.BOS.BusinessEntity.BillTrack
{
    public static class TrackDirection
    {
        public const int All = 0;

        public const int Up = 1;

        public const int Down = 2;
    }
}

// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BillTrack.DataDetail: one linked row of a route (its id, amount, link row id and the source side's id).
using System;

namespace Kingdee.BOS.BusinessEntity.BillTrack
{
    [Serializable]
    public class DataDetail
    {
        public string LinkId { get; set; }

        public decimal Amount { get; set; }

        public string LinkCId { get; set; }

        public string SourceLinkCId { get; set; }
    }
}

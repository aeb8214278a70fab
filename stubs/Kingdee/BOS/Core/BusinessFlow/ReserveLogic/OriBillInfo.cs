// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.ReserveLogic.OriBillInfo: a bill row a reservation refers to (form, bill id and number, entry id).
namespace Kingdee.BOS.Core.BusinessFlow.ReserveLogic
{
    public class OriBillInfo
    {
        public string FormID { get; set; }

        public string InterID { get; set; }

        public string BillNo { get; set; }

        public string EntryID { get; set; }
    }
}

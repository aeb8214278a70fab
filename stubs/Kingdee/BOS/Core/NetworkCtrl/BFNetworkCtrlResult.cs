// Stand-in for the platform's Kingdee.BOS.Core.NetworkCtrl.BFNetworkCtrlResult: one write-back lock taken.
namespace Kingdee.BOS.Core.NetworkCtrl
{
    public class BFNetworkCtrlResult
    {
        public bool StartSuccess { get; set; }

        public string NetCtrlID { get; set; }

        public string BillID { get; set; }
    }
}

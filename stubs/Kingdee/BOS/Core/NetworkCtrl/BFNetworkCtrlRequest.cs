// Stand-in for the platform's Kingdee.BOS.Core.NetworkCtrl.BFNetworkCtrlRequest: the write-back locks one operation asks for, and what it got.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.NetworkCtrl
{
    public class BFNetworkCtrlRequest
    {
        public string RequstId { get; set; } = Guid.NewGuid().ToString();

        public bool StartSuccess { get; set; }

        public List<BFNetworkCtrlObject> NetworkCtrlObjects { get; set; } = new List<BFNetworkCtrlObject>();

        public List<BFNetworkCtrlResult> NetworkCtrlResults { get; set; } = new List<BFNetworkCtrlResult>();
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.NetworkCtrl.NetworkCtrlResult: the outcome of starting or checking a network control task.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.NetworkCtrl
{
    public class NetworkCtrlResult
    {
        public bool StartSuccess { get; set; }

        public string NetCtrlID { get; set; }

        public string TaskID { get; set; }

        public string InterID { get; set; }

        public string Message { get; set; }

        public string ConflictUserName { get; set; }

        public List<NetWorkCtrlMonitorInfo> ConflictMonitorInfos { get; set; }
    }
}

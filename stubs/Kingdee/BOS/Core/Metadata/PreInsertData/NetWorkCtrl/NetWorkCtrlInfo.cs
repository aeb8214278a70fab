// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.NetWorkCtrl.NetWorkCtrlInfo: a form's network control objects and their mutexes.
using System.Collections.Generic;
using Kingdee.BOS.Core.NetworkCtrl;

namespace Kingdee.BOS.Core.Metadata.PreInsertData.NetWorkCtrl
{
    public class NetWorkCtrlInfo : AbstractPreInsertData
    {
        public List<NetworkCtrlObject> NetworkCtrlObjs { get; set; } = new List<NetworkCtrlObject>();

        public List<NetworkCtrlMutexObject> NetworkCtrlMutexObjs { get; set; } = new List<NetworkCtrlMutexObject>();
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.NetWorkCtrl.NetWorkCtrlInfo_L: a form's network control objects' names in one locale.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData.NetWorkCtrl
{
    public class NetWorkCtrlInfo_L : AbstractPreInsertData_L
    {
        public List<NetworkCtrlObject_L> Items { get; set; } = new List<NetworkCtrlObject_L>();

        public void AddNetCtrlObjL(NetworkCtrlObject_L item)
        {
            this.Items.Add(item);
        }
    }
}

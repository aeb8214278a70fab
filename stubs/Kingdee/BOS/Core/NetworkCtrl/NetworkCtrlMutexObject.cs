// Stand-in for the platform's Kingdee.BOS.Core.NetworkCtrl.NetworkCtrlMutexObject: two network control objects that exclude each other (a row of T_BAS_NETWORKCTRLMUTEX).
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.NetworkCtrl
{
    [DataEntityType(Alias = "T_BAS_NETWORKCTRLMUTEX")]
    public class NetworkCtrlMutexObject
    {
        [SimpleProperty(IsPrimaryKey = true, Alias = "FID")]
        public string Id { get; set; }

        [SimpleProperty(Alias = "FNETCTRLID")]
        public string NetCtrlId { get; set; }

        [SimpleProperty(Alias = "FMUTEXOBJID")]
        public string MutexObjId { get; set; }
    }
}

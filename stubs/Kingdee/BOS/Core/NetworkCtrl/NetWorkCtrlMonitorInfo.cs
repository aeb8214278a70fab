// Stand-in for the platform's Kingdee.BOS.Core.NetworkCtrl.NetWorkCtrlMonitorInfo: a started network control task (a row of T_BAS_NETWORKCTRLRECORDS), saved and read by the ORM.
using System;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.NetworkCtrl
{
    [DataEntityType(Alias = "T_BAS_NETWORKCTRLRECORDS")]
    public class NetWorkCtrlMonitorInfo
    {
        [SimpleProperty(IsPrimaryKey = true, Alias = "FID")]
        public string Id { get; set; }

        [SimpleProperty(Alias = "FNETCTRLID")]
        public string NetCtrlId { get; set; }

        [SimpleProperty(Alias = "FNETCTRLTYPE")]
        public NetworkCtrlType NetCtrlType { get; set; }

        [SimpleProperty(Alias = "FINTERID")]
        public string InterID { get; set; }

        [SimpleProperty(Alias = "FFUNCDEATILID")]
        public string FuncDeatilId { get; set; }

        [SimpleProperty(Alias = "FORGID")]
        public long OrgID { get; set; }

        [SimpleProperty(Alias = "FUSERID")]
        public int StartMenID { get; set; }

        [SimpleProperty(Alias = "FCOMPUTERNAME")]
        public string ComputerName { get; set; }

        [SimpleProperty(Alias = "FIP")]
        public string IP { get; set; }

        [SimpleProperty(Alias = "FOPERATIONDESC")]
        public string OperationDesc { get; set; }

        [SimpleProperty(Alias = "FTOKEN")]
        public string Token { get; set; }

        [SimpleProperty(Alias = "FTIME")]
        public DateTime StartTime { get; set; } = DateTime.Now;
    }
}

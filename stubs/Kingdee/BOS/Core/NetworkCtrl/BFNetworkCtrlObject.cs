// Stand-in for the platform's Kingdee.BOS.Core.NetworkCtrl.BFNetworkCtrlObject: a write-back lock on one source bill (a row of T_BF_NETWORKCTRL), saved and read by the ORM.
using System;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.NetworkCtrl
{
    [DataEntityType(Alias = "T_BF_NETWORKCTRL")]
    public class BFNetworkCtrlObject
    {
        [SimpleProperty(IsPrimaryKey = true, Alias = "FID")]
        public string Id { get; set; }

        [SimpleProperty(Alias = "FREQUSTID")]
        public string RequstId { get; set; }

        [SimpleProperty(Alias = "FBILLID")]
        public string BillID { get; set; }

        [SimpleProperty(Alias = "FWBRULEID")]
        public string WBRuleId { get; set; }

        [SimpleProperty(Alias = "FOBJECTTYPEID")]
        public string ObjectTypeId { get; set; }

        [SimpleProperty(Alias = "FUSERID")]
        public int UserId { get; set; }

        [SimpleProperty(Alias = "FCOMPUTERNAME")]
        public string ComputerName { get; set; }

        [SimpleProperty(Alias = "FIP")]
        public string IP { get; set; }

        [SimpleProperty(Alias = "FTOKEN")]
        public string Token { get; set; }

        [SimpleProperty(Alias = "FTIME")]
        public DateTime Time { get; set; }

        [SimpleProperty(Alias = "FOPERATIONDESC")]
        public string OperationDesc { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.TaxManagement.BisOrgTaxNumberInfo: an organisation and its taxpayer.
using System;
using System.Xml.Serialization;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.TaxManagement
{
    [Serializable]
    public class BisOrgTaxNumberInfo
    {
        public long OrgId { get; set; }

        [XmlIgnore]
        public DynamicObject Org { get; set; }

        public TaxNumberInfo TaxNumberInfo { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.TaxManagement.TaxAdministration: a tax data synchronisation plan as plug-ins see it.
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.TaxManagement
{
    [Serializable]
    public class TaxAdministration
    {
        public long TaxAdministrationId { get; set; }

        public string CurTaxType { get; set; }

        public string ObjectType { get; set; }

        public List<BisOrgTaxNumberInfo> BisOrgTaxNumberInfos { get; set; }
    }
}

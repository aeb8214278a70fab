// Stand-in for the platform's Kingdee.BOS.Core.TaxManagement.TaxNumberInfo: the taxpayer of an organisation as the invoice cloud knows it.
using System;

namespace Kingdee.BOS.Core.TaxManagement
{
    [Serializable]
    public class TaxNumberInfo
    {
        public string OrganizationCode { get; set; }

        public string OrganizationName { get; set; }

        public string TaxNumber { get; set; }

        public long OrgKey { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.TaxManagement.TaxData: tax data of one organisation to send: a file or the data itself.
using System;

namespace Kingdee.BOS.Core.TaxManagement
{
    [Serializable]
    public class TaxData
    {
        public string FilePath { get; set; }

        public BisOrgTaxNumberInfo BisOrgTaxNumberInfo { get; set; }
    }
}

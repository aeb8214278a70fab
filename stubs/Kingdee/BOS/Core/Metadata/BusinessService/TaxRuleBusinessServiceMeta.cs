// Stand-in for the platform's Kingdee.BOS.Core.Metadata.BusinessService.TaxRuleBusinessServiceMeta: the tax rule service of a conversion, with the keys of the fields it reads and fills.
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Metadata.BusinessService
{
    public class TaxRuleBusinessServiceMeta : FormBusinessService
    {
        public string FTaxEntryKey { get; set; }

        public string FBillTypeKey { get; set; }

        public string FCustomerOrsupplierKey { get; set; }

        public string FMaterialKey { get; set; }

        public string FTaxRateKey { get; set; }

        public string FTaxCombinationKey { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.TaxDetailSubEntryEntity: the tax detail rows of an entry, with the keys of the entry fields the taxes are computed from.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class TaxDetailSubEntryEntity : SubEntryEntity
    {
        // Tax property name (such as "TaxRate" or "TaxAmount") to the property name it has on the rows.
        public Dictionary<string, string> EntityNameMaps { get; set; } = new Dictionary<string, string>();

        public string RelateQty { get; set; }

        public string RelateUnitPrice { get; set; }

        public string RelateRowDiscount { get; set; }

        public string RelateTotalBillDiscount { get; set; }

        public string RelateTaxCombination { get; set; }

        public string RelateTaxAmount { get; set; }

        public string RelateTaxRate { get; set; }
    }
}

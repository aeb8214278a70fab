// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.PrivateEnumType: the enumeration a private combo field carries with it.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class PrivateEnumType
    {
        public string EnumTypeId { get; set; }

        public LocaleValue EnumTypeName { get; set; } = new LocaleValue();

        public List<PrivateEnumItem> EnumItems { get; set; } = new List<PrivateEnumItem>();
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.BaseQtyField: a quantity in the base unit.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class BaseQtyField : QtyField
    {
        public List<QtyField> RefQtyFields { get; set; }
    }
}

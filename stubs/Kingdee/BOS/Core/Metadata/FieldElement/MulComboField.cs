// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.MulComboField: a field choosing several items of an enumeration.
using System;
using System.Linq;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class MulComboField : ComboField
    {
        // The captions of the comma-separated values, comma-separated.
        public string GetMulEnumItemName(object value)
        {
            if (value == null)
            {
                return null;
            }
            return string.Join(",", value.ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => this.GetEnumItemName(v) ?? v));
        }
    }
}

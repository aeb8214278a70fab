// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.BillStatusField: the document status field.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.StatusElement;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class BillStatusField : ComboField
    {
        public List<StatusItem> StatusItems { get; set; } = new List<StatusItem>();

        public string GetStatusName(object value)
        {
            StatusItem item = value == null ? null : this.StatusItems.FirstOrDefault(x => x.StatusValue == value.ToString());
            return item == null || item.StatusName == null ? null : item.StatusName.ToString();
        }
    }
}

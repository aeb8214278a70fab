// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ControlElement.FilterGridAppearance: the FilterGrid control of a filter form, with the fields it offers.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    public class FilterGridAppearance : ControlAppearance
    {
        public List<FilterGridField> FieldList { get; set; } = new List<FilterGridField>();
    }
}

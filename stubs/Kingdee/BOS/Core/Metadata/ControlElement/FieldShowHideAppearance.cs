// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ControlElement.FieldShowHideAppearance: the FieldShowHide control of a filter form, with the fields it offers.
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    public class FieldShowHideAppearance : ControlAppearance
    {
        public List<Field> FieldList { get; set; } = new List<Field>();
    }
}

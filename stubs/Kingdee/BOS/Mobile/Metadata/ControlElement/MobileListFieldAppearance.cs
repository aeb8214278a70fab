// Stand-in for the platform's Kingdee.BOS.Mobile.Metadata.ControlElement.MobileListFieldAppearance: a column of a mobile list, showing a field of the source bill (its ControlKey).
using Kingdee.BOS.Core.Metadata.ControlElement;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Mobile.Metadata.ControlElement
{
    public class MobileListFieldAppearance : ControlAppearance
    {
        public string ControlKey { get; set; }

        public FieldAppearance SourceFieldAppearance { get; set; }
    }
}

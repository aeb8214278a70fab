// Stand-in for the platform's Kingdee.BOS.Mobile.Metadata.ControlElement.MobileProxyFieldAppearance: the appearance of a mobile proxy field, with that of its source field.
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Mobile.Metadata.FieldElement;

namespace Kingdee.BOS.Mobile.Metadata.ControlElement
{
    public class MobileProxyFieldAppearance : FieldAppearance
    {
        public new MobileProxyField Field { get; set; }

        public FieldAppearance SourceFieldAppearance { get; set; }
    }
}

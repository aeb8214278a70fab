// Stand-in for the platform's Kingdee.BOS.Mobile.Metadata.FieldElement.MobileProxyField: a mobile field that shows a field of the source bill (its ControlFieldKey).
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Mobile.Metadata.FieldElement
{
    public class MobileProxyField : Field
    {
        public Field SourceField { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.RadioField: a radio button group field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class RadioField : ComboField
    {
    }
}

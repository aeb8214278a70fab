// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.ColorField: a colour field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class ColorField : Field
    {
    }
}

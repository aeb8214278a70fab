// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.ImageField: an image field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class ImageField : Field
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.PictureField: a picture field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class PictureField : Field
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.ImageField: an image field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class ImageField : Field
    {
        // The image's bytes.
        internal override System.Type ValueType
        {
            get { return typeof(byte[]); }
        }
    }
}

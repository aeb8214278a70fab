// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.ImageFileServerField: an image held on the file server.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class ImageFileServerField : FileServerField
    {
    }
}

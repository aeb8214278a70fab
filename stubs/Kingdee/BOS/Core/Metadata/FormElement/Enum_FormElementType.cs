// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormElement.Enum_FormElementType: named values of a form's ElementType (the stand-in's own numbering).
namespace Kingdee.BOS.Core.Metadata.FormElement
{
    public static class Enum_FormElementType
    {
        public const int AttachmentForm = 600;
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.LargeRichTextField: a long rich text field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class LargeRichTextField : LargeTextField
    {
    }
}

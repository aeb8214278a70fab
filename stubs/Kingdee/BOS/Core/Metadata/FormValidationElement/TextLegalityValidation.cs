// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.TextLegalityValidation: the rule that text holds no SQL or script keywords (run by the library's TextLegalityValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class TextLegalityValidation : AbstractValidation
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.TextScopeValidation: the rule that text lengths stay within their fields' limits (run by the library's TextScopeValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class TextScopeValidation : AbstractValidation
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.ScopeValidation: the rule that values stay within their fields' limits (run by the library's ScopeValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class ScopeValidation : AbstractValidation
    {
    }
}

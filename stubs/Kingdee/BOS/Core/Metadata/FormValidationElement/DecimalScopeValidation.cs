// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.DecimalScopeValidation: the rule that numbers stay within their fields' limits (run by the library's DecimalScopeValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class DecimalScopeValidation : AbstractValidation
    {
    }
}

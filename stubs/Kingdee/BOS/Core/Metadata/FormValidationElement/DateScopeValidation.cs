// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.DateScopeValidation: the rule that dates stay within their fields' limits (run by the library's DateScopeValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class DateScopeValidation : AbstractValidation
    {
    }
}

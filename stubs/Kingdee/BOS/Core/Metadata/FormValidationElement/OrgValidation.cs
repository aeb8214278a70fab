// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.OrgValidation: the rule that the user may add in the bill's organization (run by the library's OrgValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class OrgValidation : AbstractValidation
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.RequiredValidation: the rule that a field must be filled.
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class RequiredValidation : AbstractValidation
    {
    }
}

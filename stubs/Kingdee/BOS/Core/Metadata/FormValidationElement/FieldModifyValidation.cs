// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.FieldModifyValidation: the rule that fields are not changed once the bill is audited (run by the library's FieldModifyValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class FieldModifyValidation : AbstractValidation
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.FieldRepeatValidation: the rule that a field's value must not repeat among bills.
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class FieldRepeatValidation : AbstractValidation
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.FieldBillRepeatValidation: the rule that a field does not repeat among the rows of one bill (run by the library's FieldBillRepeatValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class FieldBillRepeatValidation : AbstractValidation
    {
    }
}

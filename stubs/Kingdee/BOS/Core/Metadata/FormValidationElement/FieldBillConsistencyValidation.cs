// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.FieldBillConsistencyValidation: the rule that a field has the same value on every entry row of a bill (run by the library's FieldBillConsistencyValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class FieldBillConsistencyValidation : AbstractValidation
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.BillExistValidation: the rule that a saved bill still exists (run by the library's BillExistValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class BillExistValidation : AbstractValidation
    {
    }
}

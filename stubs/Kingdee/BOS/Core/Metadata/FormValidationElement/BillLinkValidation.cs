// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.BillLinkValidation: the rule that entries come from a conversion link (run by the library's BillLinkValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class BillLinkValidation : AbstractValidation
    {
    }
}

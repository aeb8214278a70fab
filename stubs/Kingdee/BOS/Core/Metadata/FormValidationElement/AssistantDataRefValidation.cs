// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.AssistantDataRefValidation: the rule that lookup entries in use are not deleted (run by the library's AssistantDataRefValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class AssistantDataRefValidation : AbstractValidation
    {
    }
}

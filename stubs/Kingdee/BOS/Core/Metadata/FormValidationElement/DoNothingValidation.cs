// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.DoNothingValidation: the rule that accepts everything (run by the library's DoNothingValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class DoNothingValidation : AbstractValidation
    {
    }
}

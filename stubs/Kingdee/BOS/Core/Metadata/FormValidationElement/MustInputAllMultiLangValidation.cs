// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.MustInputAllMultiLangValidation: the rule that multi-language text is filled in every language in use or in none (run by the library's MustInputAllMultiLangValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class MustInputAllMultiLangValidation : AbstractValidation
    {
    }
}

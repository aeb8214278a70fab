// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.RegexValidation: the rule a regular expression the text of fields must match (run by the library's RegexValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class RegexValidation : AbstractValidation
    {
    }
}

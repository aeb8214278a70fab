// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.StringFormatValidation: the rule that text fields match a pattern.
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class StringFormatValidation : AbstractValidation
    {
        public string RegexPattern { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.RegexValidation: the rule a regular expression the text of fields must match (run by the library's RegexValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class RegexValidation : AbstractValidation
    {
        public string RegexPattern { get; set; }

        // The rule hands its pattern to the validator it creates.
        public override Kingdee.BOS.Core.Validation.AbstractValidator CreateValidator()
        {
            Kingdee.BOS.Core.Validation.AbstractValidator validator = base.CreateValidator();
            validator.GetType().GetProperty("RegexPattern").SetValue(validator, this.RegexPattern, null);
            return validator;
        }
    }
}

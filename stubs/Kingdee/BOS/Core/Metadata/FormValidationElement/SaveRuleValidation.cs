// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.SaveRuleValidation: the rule of save rules (run by the library's SaveRuleValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class SaveRuleValidation : AbstractValidation
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.DefaultDataValidation: the rule that only one record is the default (run by the library's DefaultDataValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class DefaultDataValidation : AbstractValidation
    {
    }
}

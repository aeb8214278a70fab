// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.BaseDataNumberValidation: the rule that a base-data code is unique (run by the library's BaseDataNumberValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class BaseDataNumberValidation : AbstractValidation
    {
    }
}

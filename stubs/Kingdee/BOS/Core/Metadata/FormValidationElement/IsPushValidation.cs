// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.IsPushValidation: the rule checking bills made by a push (run by the library's IsPushValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class IsPushValidation : AbstractValidation
    {
    }
}

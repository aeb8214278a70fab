// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.RunningTimeConfigValidation: the rule of running-time settings (run by the library's RunningTimeConfigValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class RunningTimeConfigValidation : AbstractValidation
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FormValidationElement.MailFormatValidation: the rule that fields hold a mail address (run by the library's MailFormatValidator).
namespace Kingdee.BOS.Core.Metadata.FormValidationElement
{
    public class MailFormatValidation : AbstractValidation
    {
    }
}

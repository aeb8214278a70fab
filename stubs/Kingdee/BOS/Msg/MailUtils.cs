// Stand-in for the platform's Kingdee.BOS.Msg.MailUtils: sends mail through a mail server. No mail server is reachable from here, so every send fails as one to an unreachable server does.
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;

namespace Kingdee.BOS.Msg
{
    public static class MailUtils
    {
        public static void Sendmail(EmailMessageInfo info)
        {
            throw Unreachable(info == null ? null : info.SmtpHost);
        }

        public static void Sendmail(string from, string fromName, List<string> to, string subject, string body, string smtpHost, int port, bool enableSsl, Dictionary<string, Stream> attachments, string userName, string password)
        {
            throw Unreachable(smtpHost);
        }

        private static SmtpException Unreachable(string host)
        {
            return new SmtpException(SmtpStatusCode.ServiceNotAvailable, "The mail server " + host + " is not reachable.");
        }
    }
}

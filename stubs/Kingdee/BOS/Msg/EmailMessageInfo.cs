// Stand-in for the platform's Kingdee.BOS.Msg.EmailMessageInfo: a mail to send: its server, account, receivers, text and attached files.
using System.Collections.Generic;

namespace Kingdee.BOS.Msg
{
    public class EmailMessageInfo
    {
        public string SmtpHost { get; set; }

        public int SmtpPort { get; set; }

        public bool EnableSSL { get; set; }

        public EmailSendType SendType { get; set; }

        public EmailProtocol Protocol { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string From { get; set; }

        public string FromName { get; set; }

        public List<string> To { get; set; }

        public List<string> Cc { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public string Parameters { get; set; }

        // The paths of the files to attach.
        public List<string> Attachments { get; set; } = new List<string>();
    }
}

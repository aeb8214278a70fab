// Stand-in for the platform's Kingdee.BOS.BusinessEntity.Warn.MailWarnMessageInfo: one alert mail to send.
namespace Kingdee.BOS.BusinessEntity.Warn
{
    public class MailWarnMessageInfo
    {
        public long SenderId { get; set; }

        public string SenderName { get; set; }

        public string SenderMail { get; set; }

        public long ReceiverId { get; set; }

        public string ReceiverName { get; set; }

        public string ReceiverMail { get; set; }

        public string MailWarnSubject { get; set; }

        public string MailWarnContent { get; set; }
    }
}

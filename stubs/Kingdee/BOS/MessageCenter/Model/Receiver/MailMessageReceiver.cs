// Stand-in for the platform's Kingdee.BOS.MessageCenter.Model.Receiver.MailMessageReceiver: a mail address that receives a message.
namespace Kingdee.BOS.MessageCenter.Model.Receiver
{
    public class MailMessageReceiver : MessageReceiver
    {
        public string MailAddress { get; set; }
    }
}

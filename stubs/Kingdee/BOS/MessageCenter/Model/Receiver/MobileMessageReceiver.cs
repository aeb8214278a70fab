// Stand-in for the platform's Kingdee.BOS.MessageCenter.Model.Receiver.MobileMessageReceiver: a phone number that receives a message.
namespace Kingdee.BOS.MessageCenter.Model.Receiver
{
    public class MobileMessageReceiver : MessageReceiver
    {
        public string Phone { get; set; }
    }
}

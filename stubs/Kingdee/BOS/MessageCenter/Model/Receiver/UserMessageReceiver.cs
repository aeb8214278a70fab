// Stand-in for the platform's Kingdee.BOS.MessageCenter.Model.Receiver.UserMessageReceiver: a user who receives a message.
namespace Kingdee.BOS.MessageCenter.Model.Receiver
{
    public class UserMessageReceiver : MessageReceiver
    {
        public long UserId { get; set; }
    }
}

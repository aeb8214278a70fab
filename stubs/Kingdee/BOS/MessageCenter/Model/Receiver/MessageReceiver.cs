// Stand-in for the base of the platform's message-centre receivers (Kingdee.BOS.MessageCenter.Model.Receiver): one receiver of a message.
namespace Kingdee.BOS.MessageCenter.Model.Receiver
{
    public abstract class MessageReceiver
    {
    }
}

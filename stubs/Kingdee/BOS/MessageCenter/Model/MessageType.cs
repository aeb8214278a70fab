// Stand-in for the platform's Kingdee.BOS.MessageCenter.Model.MessageType: the kinds of message-centre messages.
namespace Kingdee.BOS.MessageCenter.Model
{
    public enum MessageType
    {
        SimpleText = 1
    }
}

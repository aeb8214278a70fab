// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.MessageType: the kind of a message-centre message.
namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    public enum MessageType
    {
        notice = 0,
        NewMessageType = 1,
        BusinessFlow = 2,
        Warn = 3,
        PersonalMsg = 4,
        严斑系统消息 = 5
    }
}

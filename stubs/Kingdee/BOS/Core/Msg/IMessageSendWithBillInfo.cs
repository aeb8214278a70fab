// Stand-in for the platform's Kingdee.BOS.Core.Msg.IMessageSendWithBillInfo: a message to send about a bill.
namespace Kingdee.BOS.Core.Msg
{
    public interface IMessageSendWithBillInfo<T> : IMessageSendInfo<T> where T : IMsgUser
    {
        string ObjectTypeId { get; }

        string KeyValue { get; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Contracts.MessageSet.IMessageSetService, a contract that no class of this library implements.
namespace Kingdee.BOS.Contracts.MessageSet
{
    public interface IMessageSetService
    {
        System.Collections.Generic.List<long> GetReceiverUserIdById(Context ctx, string receiverTemplateId);
    }
}

// Stand-in for the message centre's message settings (Kingdee.BOS.Contracts.MessageSet.IMessageSetService): the message centre
// is not reachable here, so a receiver template names no user.
namespace Kingdee.BOS.App.Services
{
    using System.Collections.Generic;
    using Kingdee.BOS.Contracts.MessageSet;

    public class MessageSetService : IMessageSetService
    {
        public List<long> GetReceiverUserIdById(Context ctx, string receiverTemplateId)
        {
            return new List<long>();
        }
    }
}

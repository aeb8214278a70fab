// Stand-in for the message queue's mapping state (Kingdee.BOS.Contracts.Messages.IMapStatusMqService): no message queue runs
// here, so no mapping of a queued message is kept to mark.
namespace Kingdee.BOS.App.Services
{
    using Kingdee.BOS.Contracts.Messages;
    using Kingdee.BOS.Core.Schedules;

    public class MapStatusMqService : IMapStatusMqService
    {
        public void UpdateMapStateMqExceptionMsgId(Context ctx, AsyncMessage msg, int exceptionMsgId)
        {
        }
    }
}

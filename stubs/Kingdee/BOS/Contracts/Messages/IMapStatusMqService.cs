// Stand-in for the platform's Kingdee.BOS.Contracts.Messages.IMapStatusMqService, a contract that no class of this library implements.
namespace Kingdee.BOS.Contracts.Messages
{
    public interface IMapStatusMqService
    {
        void UpdateMapStateMqExceptionMsgId(Context ctx, Kingdee.BOS.Core.Schedules.AsyncMessage msg, int exceptionMsgId);
    }
}

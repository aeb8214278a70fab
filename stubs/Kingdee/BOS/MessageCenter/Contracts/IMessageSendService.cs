// Stand-in for the platform's Kingdee.BOS.MessageCenter.Contracts.IMessageSendService, a contract that no class of this library implements.
namespace Kingdee.BOS.MessageCenter.Contracts
{
    public interface IMessageSendService
    {
        Kingdee.BOS.BusinessEntity.ResultInfo<int> AsyncSendSimpleTextMessage(Context ctx, Kingdee.BOS.MessageCenter.Model.SimpleTextMessageSendInfo sendInfo);

        Kingdee.BOS.MessageCenter.Model.MessageSendResultInfo SendSimpleTextMessage(Context ctx, Kingdee.BOS.MessageCenter.Model.SimpleTextMessageSendInfo sendInfo);

        Kingdee.BOS.MessageCenter.Model.MessageSendResultInfo SendObjectMessage(Context ctx, Kingdee.BOS.MessageCenter.Model.ObjectMessageSendInfo sendInfo);

        void AsyncSendBatchObjectMessage(Context ctx, Kingdee.BOS.MessageCenter.Model.BatchObjectMessageSendInfo sendInfo);
    }
}

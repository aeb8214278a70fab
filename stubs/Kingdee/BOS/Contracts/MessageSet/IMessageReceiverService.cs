// Stand-in for the platform's Kingdee.BOS.Contracts.MessageSet.IMessageReceiverService, a contract that no class of this library implements.
namespace Kingdee.BOS.Contracts.MessageSet
{
    public interface IMessageReceiverService
    {
        Kingdee.BOS.Core.MessageCenter.Messageset.MsgSetReceiveInfo GetMessageReceiverInfo(Context ctx, Kingdee.BOS.MessageCenter.Model.ObjectMessageSendInfo sendInfo, Kingdee.BOS.Orm.DataEntity.DynamicObject dataEntity, Kingdee.BOS.Core.Metadata.BusinessInfo businessInfo);

        Kingdee.BOS.Core.MessageCenter.Messageset.MsgSetReceiveInfo GetMessageReceiverInfos(Context ctx, Kingdee.BOS.MessageCenter.Model.ObjectMessageSendInfo sendInfo, Kingdee.BOS.Orm.DataEntity.DynamicObject[] dataEntities, Kingdee.BOS.Core.Metadata.BusinessInfo businessInfo);
    }
}

// Stand-in for the platform's Kingdee.BOS.Contracts.IUserXunTongService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using System.Collections.Generic;

    public interface IUserXunTongService
    {
        string GetXunTongOpenID(Context ctx, int userID);
        Kingdee.BOS.BusinessEntity.UserManager.UserOptionConfig GetUserOperationConfig(Context ctx);
        List<string> GetXunTongOpenIds(Context ctx, List<string> userIds);
        List<Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo> GetUserMapByLongUserId(Context ctx, List<long> userids);
        void UpdateXunTongUserMap(Context ctx, Dictionary<string, string> openIDAndPhoneList);
        void DeleteXunTongUserMap(Context ctx);
        void DeleteXunTongUserMap(Context ctx, List<Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo> userMapInfoList);
        void UpdateXunTongUserMap(Context ctx, List<Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo> userMapInfoList);
        bool IsSyncUserAmount(Context ctx);
        bool IsAddNewRegUser(Context ctx);
        void SaveYunzhijiaLogReceiver(Context ctx, List<Kingdee.BOS.BusinessEntity.YunZhiJia.YunZhiJiaMsgReceiver> msgReceiver);
        List<Kingdee.BOS.Msg.XTReceiverInfo> GetYunZhiJiaMsgReceiversByUserIds(Context ctx, List<long> userIds);
        List<Kingdee.BOS.Msg.XTReceiverInfo> GetYunZhiJiaMsgReceiversByOpenIds(Context ctx, List<string> openIds);
    }
}

// Stand-in for the platform's Kingdee.BOS.Contracts.IWarnService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.BusinessEntity;
    using Kingdee.BOS.BusinessEntity.Warn;
    using Kingdee.BOS.Core.Warn;
    using Kingdee.BOS.Core.Warn.Message;
    using System.Collections.Generic;

    public interface IWarnService
    {
        ResultInfo ExecuteDataClearTask(Context ctx);
        string GetWarnObjectByWarnid(Context ctx, string warnid);
        WarnDisplayFieldCollection GetWarnDisplayFieldByWarnID(Context ctx, string warnid);
        WarnDispayFieldOrderCollection GetWarnDisplayFieldOrderList(Context ctx, string warnid);
        void DeleteWarnCardMsg(Context ctx, string warnid, long userid);
        WarnSqlRptCondition QuerysqlRptCondition(Context ctx, string id);
        ResultInfo ExecuteWarnObjectSyncTask(Context ctx);
        List<WarnDisplayFieldValueCollection> GetWarnDisFieldValueListByUserID(Context ctx, string warnid, string messageid, long userID);
        WarnCardSetFieldCollection GetWarnCardSetFieldByWarnID(Context ctx, string warnid);
        void InsertWarnUserCard(Context ctx, WarnCardOption cardOption);
        WarnCardModel GetWarnCardModelByWarnid(Context ctx, string warnid);
        WarnParamConfigInfo GetWarnParamConfigInfo(Context ctx);
        ResultInfo SaveWarnParamConfig(Context ctx, WarnParamConfigInfo info);
        void InsertH5LayoutCardInfo(Context ctx, WarnH5LayoutCardInfo cardInfo, List<int> useridList, List<int> roleidList);
    }
}

// Stand-in for the platform's Kingdee.BOS.Contracts.IYunZhiJiaService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using System;

    public interface IYunZhiJiaService
    {
        Boolean IsAutoConfigure(Context ctx);
        Boolean IsStartUnifiedProcess(Context ctx);
        Kingdee.BOS.BusinessEntity.YunZhiJia.YunZhiJiaInfo GetYunZhiJiaInfo(Context ctx);
        Kingdee.BOS.BusinessEntity.ResultInfo<Kingdee.BOS.BusinessEntity.CloudPlatform.YunZhiJiaKeyResult> GetKey(Context ctx, string prod_inst_code);
        Kingdee.BOS.BusinessEntity.ResultInfo<Kingdee.BOS.BusinessEntity.CloudPlatform.ShowTeamResult> ShowTeam(Context ctx, string prod_inst_code);
        Kingdee.BOS.BusinessEntity.ResultInfo<Kingdee.BOS.BusinessEntity.ProductInstanceInfo> GetProductInstanceInfo(Context ctx, string prod_inst_code);
        Kingdee.BOS.BusinessEntity.ResultInfo<Kingdee.BOS.BusinessEntity.CloudPlatform.OpenIdResult> GetOpenIds(Context ctx, string prod_inst_code, string[] uids);
        Kingdee.BOS.BusinessEntity.ResultInfo<Kingdee.BOS.BusinessEntity.CloudPlatform.YunZhiJiaAuthResult> Authentication(Context ctx, string userName, string password);
        Kingdee.BOS.BusinessEntity.ResultInfo<Kingdee.BOS.BusinessEntity.YunZhiJia.YunZhiJiaInfo> Initialize(Context ctx);
        Kingdee.BOS.BusinessEntity.ResultInfo SaveYZJConfig(Context ctx, Kingdee.BOS.BusinessEntity.YunZhiJia.YunZhiJiaInfo info);
        System.Collections.Generic.List<Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo> GetUsers(Context ctx, long[] userIds);
    }
}

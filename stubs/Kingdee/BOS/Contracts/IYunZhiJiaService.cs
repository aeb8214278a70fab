// Stand-in for the platform's Kingdee.BOS.Contracts.IYunZhiJiaService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using System;

    public interface IYunZhiJiaService
    {
        Boolean IsAutoConfigure(Context ctx);
        Boolean IsStartUnifiedProcess(Context ctx);
        Kingdee.BOS.BusinessEntity.YunZhiJia.YunZhiJiaInfo GetYunZhiJiaInfo(Context ctx);
        Kingdee.BOS.BusinessEntity.ResultInfo<Kingdee.BOS.BusinessEntity.YunZhiJia.YunZhiJiaInfo> Initialize(Context ctx);
        Kingdee.BOS.BusinessEntity.ResultInfo SaveYZJConfig(Context ctx, Kingdee.BOS.BusinessEntity.YunZhiJia.YunZhiJiaInfo info);
        System.Collections.Generic.List<Kingdee.BOS.BusinessEntity.YunZhiJia.UserMapInfo> GetUsers(Context ctx, long[] userIds);
    }
}

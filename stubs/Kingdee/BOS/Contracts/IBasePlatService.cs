// Stand-in for the platform's Kingdee.BOS.Contracts.IBasePlatService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.BusinessEntity;

    public interface IBasePlatService
    {
        ResultInfo SetOnlyAdminLogin(Context ctx, bool isOnlyAdminLogin);

        BasePlatSystemParamInfo GetBasePlatSysParam(Context ctx);
    }
}

// Stand-in for the management centre's system parameters (Kingdee.BOS.Contracts.ManagementCenter.IMCSysParameterService): the
// management centre is not reachable here, so no parameter is found.
namespace Kingdee.BOS.App.Services
{
    using Kingdee.BOS.Contracts.ManagementCenter;
    using Kingdee.BOS.Orm.DataEntity;

    public class MCSysParameterService : IMCSysParameterService
    {
        public DynamicObject GetSysParamter(long orgId, long acctBookId, string parameterObjId)
        {
            return null;
        }
    }
}

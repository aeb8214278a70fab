// Stand-in for the platform's Kingdee.BOS.Contracts.ManagementCenter.IMCSysParameterService, a contract that no class of this library implements.
namespace Kingdee.BOS.Contracts.ManagementCenter
{
    public interface IMCSysParameterService
    {
        Kingdee.BOS.Orm.DataEntity.DynamicObject GetSysParamter(long orgId, long acctBookId, string parameterObjId);
    }
}

// Stand-in for the platform's Kingdee.BOS.Contracts.ISystemParameterService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Orm.DataEntity;
    using System;
    using System.Collections.Generic;

    public interface ISystemParameterService
    {
        IOperationResult Save(Context ctx, BusinessInfo info, DynamicObject obj, long orgId, long acctBookId, bool ignoreWarning, long acctpolicyId = 0, string operationNumber = "");
        DynamicObject Load(Context ctx, long orgId, long acctBookId, string parameterObjId, long acctpolicyID = 0, bool bIsRunTime = true);
        Dictionary<long, Object> GetParamter(Context ctx, List<long> orgIds, long acctBookId, string parameterObjId, string parameterName);
        object GetParamter(Context ctx, long orgId, long acctBookId, string parameterObjId, string parameterName, long acctpolicyID = 0);
        Dictionary<string, object> GetParamterWithConfig(Context ctx, long orgId, long acctBookId, string parameterObjId, Dictionary<string, string> paramNameConfigKeyMapList, long acctpolicyID = 0);
        DynamicObject[] LoadBillGlobalParameterWithCache(Context ctx, string[] formIds);
        string[] GetCloudContactsBaseField(Context ctx, string MetaDataId);
        IOperationResult Save(Context ctx, BusinessInfo info, DynamicObject obj);
        IOperationResult Save(Context ctx, string parameterObjId, DynamicObject obj, long orgId, long acctBookId, long acctpolicyId = 0);
    }
}

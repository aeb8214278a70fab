// Stand-in for the platform's Kingdee.BOS.Contracts.IBusinessDataService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Orm;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Orm.Metadata.DataEntity;
    using System.Collections.Generic;

    public interface IBusinessDataService
    {
        List<string> BatchGetBillNo(Context ctx, BusinessInfo info, DynamicObject[] dataEntities);
        List<BillNoInfo> GetBillNo(Context ctx, BusinessInfo info, DynamicObject[] dataEntities, Dictionary<string, object> options = null, string specifiedCodeRule = "");
        DynamicObject LoadBillTypePara(Context ctx, BusinessInfo businessInfo, string billTypeId, bool bRunTime = true);
        DynamicObject LoadBillTypePara(Context ctx, string FormId, string billTypeId, bool bRunTime = true);
        DynamicObject[] Save(Context ctx, DynamicObject[] dataEntities, OperateOption option = null);
        void Delete(Context ctx, object[] objID, DynamicObjectType dynamicObjectType);
        void ClearCache(Context ctx, DynamicObjectType dt, IEnumerable<object> oids);
        void ClearCache(string region, string area, List<string> removeKeys);
        long GetFormRecordsCount(Context ctx, string formId);
    }
}

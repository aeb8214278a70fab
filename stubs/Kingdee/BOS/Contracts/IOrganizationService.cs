// Stand-in for the platform's Kingdee.BOS.Contracts.IOrganizationService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.Metadata.FieldElement;
    using Kingdee.BOS.Orm.DataEntity;
    using System.Collections.Generic;

    public interface IOrganizationService
    {
        OrganizationInfo GetDefaultOrganizations(Context ctx, long userId);
        string SyncAllocateInfos(Context ctx, object[] ids, string name, string formId);
        HashSet<string> GetSyncAllocateData(Context ctx, string[] ids, string formId);
        HashSet<string> GetSyncAllocateDestIds(Context ctx, string[] ids, string formId);
        DynamicObject[] GetCreateOrg(Context ctx, string fromId, string strPermissionItemId = "fce8b1aca2144beeb3c6655eaf78bc34");
        string GetOrgFilter(Context ctx, OrgField orgField, BusinessInfo business, long lngRefOrgId, string strPermissionItemId = "fce8b1aca2144beeb3c6655eaf78bc34");
        long[] GetOrgIdsByFuncId(Context ctx, string funcId);
        int GetBaseDataType(Context ctx, string Id);
        KDTimeZone GetOrgTimeZone(Context ctx, long orgId);
    }
}

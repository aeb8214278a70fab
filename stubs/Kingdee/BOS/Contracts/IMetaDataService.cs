// Stand-in for the platform's Kingdee.BOS.Contracts.IMetaDataService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.Metadata.ElementMetadata;
    using System.Collections.Generic;

    public interface IMetaDataService
    {
        string GetFormMetaDataVerion(Context ctx,string formID);
        List<DomainModel> GetDomainModelList(Context ctx);
        List<DomainModel> GetDomainModelList(Context ctx, List<int> modelIds);
        bool IsExistMetaObjectType(Context ctx, string id);
        bool IsExistMetaObjectType(Context ctx, string id, int modelTypeId);
        AbstractBusinessMetadata Load(Context ctx, string id, bool bRuntime = true);
        AbstractBusinessMetadata Load(Context ctx, string id, string layoutViewId, bool bRuntime = true);
    }
}

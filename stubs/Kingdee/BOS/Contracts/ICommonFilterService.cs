// Stand-in for the platform's Kingdee.BOS.Contracts.ICommonFilterService, a service contract of this library.
namespace Kingdee.BOS.Contracts
{
    public interface ICommonFilterService
    {
        Kingdee.BOS.Core.CommonFilter.FilterMetaData GetFilterMetaData(Context ctx, string filter);

        Kingdee.BOS.Core.CommonFilter.SchemeEntity GetSchemeData(Context ctx, string schemeID);
    }
}

// Stand-in for the platform's Kingdee.BOS.Contracts.IViewService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.SqlBuilder;
    using Kingdee.BOS.Orm;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Orm.Metadata.DataEntity;
    using System.Collections.Generic;

    public interface IViewService
    {
        DynamicObject LoadSingle(Context ctx, object pk, DynamicObjectType type);
        DynamicObject LoadSingle(Context ctx, object pk, DynamicObjectType type, OperateOption option);
        DynamicObject LoadSingle(Context ctx, object pk, BusinessInfo businessInfo, OQLFilter ofilter = null);
        DynamicObject[] Load(Context ctx, object[] pkArray, DynamicObjectType type);
        DynamicObject[] LoadFromCache(Context ctx, object[] pkArray, DynamicObjectType type);
        DynamicObject[] LoadFromCache(Context ctx, string formid, List<SelectorItemInfo> selector, OQLFilter ofilter);
        DynamicObject[] Load(Context ctx, string formid, List<SelectorItemInfo> selector, OQLFilter ofilter);
        DynamicObject[] Load(Context ctx, BusinessInfo businessInfo, List<SelectorItemInfo> selector, OQLFilter ofilter);
        DynamicObject[] Load(Context ctx, DynamicObjectType type, QueryBuilderParemeter queryParemeter);
        DynamicObject[] LoadFromCache(Context ctx, DynamicObjectType type, QueryBuilderParemeter queryParemeter);
        DynamicObject[] LoadWithCache(Context ctx, object[] pkArray, DynamicObjectType dt, bool loadReferenceData = false, OperateOption option = null);
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Objects.MainConsole.ILayoutCardDataCache: a form plug-in that refreshes a console card's cached data.
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Core.Objects.MainConsole
{
    public interface ILayoutCardDataCache
    {
        JSONObject UpdateDataWithCondition(JSONObject condition, LayoutCardCacheData data);

        CardCacheDataVaildResult VaildUpdateDataWithCondition(JSONObject condition, LayoutCardCacheData data);
    }
}

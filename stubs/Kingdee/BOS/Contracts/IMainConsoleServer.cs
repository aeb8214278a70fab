// Stand-in for the platform's Kingdee.BOS.Contracts.IMainConsoleServer: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using Kingdee.BOS.JSON;
    using System.Collections.Generic;
    using System.Data;

    public interface IMainConsoleServer
    {
        JSONArray GetSearchMenuData(Context ctx, string siteId, out HashSet<string> subSystem, out HashSet<string> allHasPermissionObjectTypes);
        DataSet GetHtml5UserList(Context ctx, Dictionary<string, object> userParameters);

        Dictionary<int, List<Kingdee.BOS.BusinessEntity.MainConsole.Html5CardInfo>> GetUsersHtml5LayoutCardList(Context ctx, List<int> userIds);

        System.Tuple<string, List<Kingdee.BOS.SqlParam>> GetCardCacheInsertItem(Context ctx, Kingdee.BOS.BusinessEntity.MainConsole.Html5CardInfo cardItem, string valueObj);

        System.Tuple<string, List<Kingdee.BOS.SqlParam>> GetCardCacheUpdateItem(Context ctx, Kingdee.BOS.BusinessEntity.MainConsole.Html5CardInfo cardItem, string valueObj);
    }
}

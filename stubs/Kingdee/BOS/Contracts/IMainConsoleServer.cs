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
    }
}

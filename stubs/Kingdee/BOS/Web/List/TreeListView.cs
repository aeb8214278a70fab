// Stand-in for the web layer's Kingdee.BOS.Web.List.TreeListView (assembly Kingdee.BOS.Web, resolved here by the host): the list view of a
// form with groups, as the plain list view.
namespace Kingdee.BOS.Web.List
{
    public class TreeListView : ListView
    {
    }
}

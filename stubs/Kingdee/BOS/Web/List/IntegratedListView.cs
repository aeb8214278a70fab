// Stand-in for the web layer's Kingdee.BOS.Web.List.IntegratedListView (assembly Kingdee.BOS.Web, resolved here by the host): the list view
// of an integrated form (element type 2100), as the plain list view.
namespace Kingdee.BOS.Web.List
{
    public class IntegratedListView : ListView
    {
    }
}

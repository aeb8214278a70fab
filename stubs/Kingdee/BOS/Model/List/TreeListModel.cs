// Stand-in for the platform's Kingdee.BOS.Model.List.TreeListModel (assembly Kingdee.BOS.Model, resolved here by the host): the data model
// of a list with groups, as the plain list model.
namespace Kingdee.BOS.Model.List
{
    public class TreeListModel : ListModel
    {
    }
}

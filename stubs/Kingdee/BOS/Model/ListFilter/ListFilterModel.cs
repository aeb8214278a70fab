// Stand-in for the platform's Kingdee.BOS.Model.ListFilter.ListFilterModel (assembly Kingdee.BOS.Model, resolved here by the host): a list's
// filter model, handed to the list engine among a list's services.
using Kingdee.BOS.Core.ListFilter;

namespace Kingdee.BOS.Model.ListFilter
{
    public class ListFilterModel : IListFilterModelService
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.ListFilter.IListFilterModelService: the service of a list's filter model, found by its type among a form's services.
namespace Kingdee.BOS.Core.ListFilter
{
    public interface IListFilterModelService
    {
    }
}

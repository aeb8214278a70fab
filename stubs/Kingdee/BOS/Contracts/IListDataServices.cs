// Stand-in for the platform's Kingdee.BOS.Contracts.IListDataServices: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    public interface IListDataServices
    {
        int GetListRowCount(Context ctx, string formId, string schemeId);
    }
}

// Stand-in for the platform's Kingdee.BOS.Business.DynamicForm.DBModel.DBModelService (assembly Kingdee.BOS.Business.DynamicForm, resolved
// here by the host): a form model's data service, handed to the list engine among a list's services.
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Business.DynamicForm.DBModel
{
    public class DBModelService : IDBModelService
    {
    }
}

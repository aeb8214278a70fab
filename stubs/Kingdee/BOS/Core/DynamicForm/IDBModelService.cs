// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.IDBModelService: the data service of a form model, found by its type among a form's services.
namespace Kingdee.BOS.Core.DynamicForm
{
    public interface IDBModelService
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.IDynamicFormViewService: a form view before it is opened with its parameter and services.
namespace Kingdee.BOS.Core.DynamicForm
{
    public interface IDynamicFormViewService
    {
        void Initialize(Bill.BillOpenParameter openParameter, IResourceServiceProvider provider);
    }
}

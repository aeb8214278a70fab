// Stand-in for the platform's Kingdee.BOS.Core.Bill.IBillViewService: the view of a bill form.
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.Bill
{
    public interface IBillViewService : IDynamicFormView
    {
    }
}

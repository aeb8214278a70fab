// Stand-in for the platform's Kingdee.BOS.Core.List.IListView: the view of a list form.
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.Core.List
{
    public interface IListView : IDynamicFormView
    {
    }
}

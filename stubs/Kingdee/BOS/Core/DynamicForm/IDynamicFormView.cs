// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.IDynamicFormView: an open form, with its metadata and data model.
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.DynamicForm
{
    public interface IDynamicFormView
    {
        Context Context { get; }

        BusinessInfo BusinessInfo { get; }

        BusinessInfo BillBusinessInfo { get; }

        IDynamicFormModel Model { get; }
    }
}

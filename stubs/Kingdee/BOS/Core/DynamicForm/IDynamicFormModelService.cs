// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.IDynamicFormModelService: a form model as a form's service provider hands it out, before it is bound to a form.
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.DynamicForm
{
    public interface IDynamicFormModelService
    {
        void SetContext(Context context, BusinessInfo businessInfo, IResourceServiceProvider provider);
    }
}

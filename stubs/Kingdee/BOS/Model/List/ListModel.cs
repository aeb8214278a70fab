// Stand-in for the platform's Kingdee.BOS.Model.List.ListModel (assembly Kingdee.BOS.Model, resolved here by the host): a list's data
// model, handed to the list engine among a list's services.
using System;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Model.List
{
    public class ListModel : IDynamicFormModelService
    {
        public void SetContext(Context context, BusinessInfo businessInfo, IResourceServiceProvider provider)
        {
            throw new NotSupportedException("stand-in: ListModel.SetContext");
        }
    }
}

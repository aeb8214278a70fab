// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.InitializeContextEventArgs: what a business service is told about the operation that runs it.
using System;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.Core.DynamicForm
{
    public class InitializeContextEventArgs : EventArgs
    {
        public InitializeContextEventArgs(Context context, BusinessInfo fullBusinessInfo, BusinessInfo businessInfo, FormBusinessService formBusinessService, OperateOption option, FormOperation formOperation)
        {
            this.Context = context;
            this.FullBusinessInfo = fullBusinessInfo;
            this.BusinessInfo = businessInfo;
            this.FormBusinessService = formBusinessService;
            this.Option = option;
            this.FormOperation = formOperation;
        }

        public Context Context { get; private set; }

        public BusinessInfo FullBusinessInfo { get; private set; }

        public BusinessInfo BusinessInfo { get; private set; }

        public FormBusinessService FormBusinessService { get; private set; }

        public OperateOption Option { get; private set; }

        public FormOperation FormOperation { get; private set; }

        public bool RequestBatchProcess { get; set; }
    }
}

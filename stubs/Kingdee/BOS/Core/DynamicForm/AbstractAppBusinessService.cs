// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.AbstractAppBusinessService: the base of a business service; it keeps what the operation tells it and does nothing itself.
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.Core.DynamicForm
{
    public abstract class AbstractAppBusinessService : IAppFormBusinessService
    {
        public Context Context { get; private set; }

        public BusinessInfo FullBusinessInfo { get; private set; }

        public BusinessInfo BusinessInfo { get; private set; }

        public FormBusinessService FormBusinessService { get; private set; }

        public FormOperation FormOperation { get; private set; }

        public OperateOption Option { get; private set; }

        // By default a service runs at the point its metadata configures.
        public virtual bool SupportActionPoint
        {
            get { return true; }
        }

        public virtual int ActionPoint
        {
            get { return 0; }
        }

        public virtual bool RequestBatchProcess
        {
            get { return false; }
        }

        public virtual void InitializeContext(InitializeContextEventArgs e)
        {
            this.Context = e.Context;
            this.FullBusinessInfo = e.FullBusinessInfo;
            this.BusinessInfo = e.BusinessInfo;
            this.FormBusinessService = e.FormBusinessService;
            this.FormOperation = e.FormOperation;
            this.Option = e.Option;
        }

        public virtual void PreparePropertys(List<string> fieldKeys)
        {
        }

        public virtual void DoActionBeforeTransaction(AppServiceNoTransArgs e)
        {
        }

        public virtual void DoAction(AppBusinessServiceArgs e)
        {
        }

        public virtual void DoActionBatch(AppBusinessServiceArgs e)
        {
        }

        public virtual void DoActionAfterTransaction(AppServiceNoTransArgs e)
        {
        }

        public virtual void RollbackData(OperationRollbackDataArgs e)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}

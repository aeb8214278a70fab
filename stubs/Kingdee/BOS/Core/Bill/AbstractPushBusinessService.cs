// Stand-in for the platform's Kingdee.BOS.Core.Bill.AbstractPushBusinessService: the base of form business services run by conversions; by default it loops over the header, runs without a precondition and does nothing.
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Bill
{
    public abstract class AbstractPushBusinessService : IPushFormBusinessService
    {
        public Context Context { get; private set; }

        public ConvertOperationResult OperationResult { get; private set; }

        // Called by the conversion through reflection before the service runs.
        protected void SetContext(Context context, ConvertOperationResult operationResult)
        {
            this.Context = context;
            this.OperationResult = operationResult;
        }

        public virtual bool RequestBatchProcess
        {
            get { return false; }
        }

        public virtual Entity GetLoopEntity(BusinessInfo info, FormBusinessService serviceElement)
        {
            return info.GetEntity(0);
        }

        public virtual bool ValidateExpression(PushBusinessServiceArgs e)
        {
            return true;
        }

        public virtual void DoAction(PushBusinessServiceArgs e)
        {
        }

        public virtual void DoActionBatch(PushBusinessServiceArgs e)
        {
            this.DoAction(e);
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractOperationServicePlugIn: the base of a plug-in that an operation (save, delete ...) calls at each of its steps.
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    public abstract class AbstractOperationServicePlugIn
    {
        public Context Context { get; private set; }

        public BusinessInfo BusinessInfo { get; private set; }

        public BusinessInfo SubBusinessInfo { get; set; }

        public FormOperation FormOperation { get; private set; }

        public OperateOption Option { get; private set; }

        public void SetContext(Context context, BusinessInfo businessInfo, FormOperation formOperation, OperateOption option)
        {
            this.Context = context;
            this.BusinessInfo = businessInfo;
            this.FormOperation = formOperation;
            this.Option = option;
        }

        public virtual void OnPrepareOperationServiceOption(OnPrepareOperationServiceEventArgs e)
        {
        }

        public virtual void OnAddValidators(AddValidatorsEventArgs e)
        {
        }

        public virtual void OnPreparePropertys(PreparePropertysEventArgs e)
        {
        }

        public virtual void BeforeDoSaveExecute(BeforeDoSaveExecuteEventArgs e)
        {
        }

        public virtual void InitializeOperationResult(IOperationResult e)
        {
        }

        public virtual void BeforeExecuteOperationTransaction(BeforeExecuteOperationTransaction e)
        {
        }

        public virtual void BeginOperationTransaction(BeginOperationTransactionArgs e)
        {
        }

        public virtual void EndOperationTransaction(EndOperationTransactionArgs e)
        {
        }

        public virtual void AfterExecuteOperationTransaction(AfterExecuteOperationTransaction e)
        {
        }

        public virtual void RollbackData(OperationRollbackDataArgs e)
        {
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.PlugIn.Args.OnPrepareOperationServiceEventArgs: the transaction settings of an operation, which plug-ins may change.
using System;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class OnPrepareOperationServiceEventArgs : EventArgs
    {
        public OnPrepareOperationServiceEventArgs(Context context)
        {
            this.Context = context;
            this.SupportTransaction = true;
            this.SurportBatchTransaction = true;
            this.AllowSetOperationResult = true;
        }

        public Context Context { get; private set; }

        public bool SupportTransaction { get; set; }

        public bool SurportBatchTransaction { get; set; }

        public bool RollbackWhenValidationError { get; set; }

        public bool AllowSetOperationResult { get; set; }
    }
}

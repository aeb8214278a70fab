// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.IAppFormBusinessService: a business service an operation runs for its bills, before, in or after its transaction.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;

namespace Kingdee.BOS.Core.DynamicForm
{
    public interface IAppFormBusinessService : IDisposable
    {
        bool SupportActionPoint { get; }

        int ActionPoint { get; }

        bool RequestBatchProcess { get; }

        void InitializeContext(InitializeContextEventArgs e);

        void PreparePropertys(List<string> fieldKeys);

        void DoActionBeforeTransaction(AppServiceNoTransArgs e);

        void DoAction(AppBusinessServiceArgs e);

        void DoActionBatch(AppBusinessServiceArgs e);

        void DoActionAfterTransaction(AppServiceNoTransArgs e);

        void RollbackData(OperationRollbackDataArgs e);
    }
}

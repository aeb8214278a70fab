// Stand-in for the platform's Kingdee.BOS.Contracts.IAllocateService: the members this library calls through it.
namespace Kingdee.BOS.Contracts
{
    using System.Collections.Generic;
    using Kingdee.BOS.Core.DynamicForm;
    using Kingdee.BOS.Core.Metadata.Operation;

    public interface IAllocateService
    {
        IOperationResult Allocate(Context ctx, AllocateParameter allocateParameter);

        List<AllocateCheckResult> CheckDistriBDFields(Context ctx, AllocateCheckParameter para);

        List<AllocateCheckResult> CheckDistriBDFieldsForAutoAllocate(Context ctx, AllocateCheckParameter para);
    }
}

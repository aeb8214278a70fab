// Stand-in for the platform's Kingdee.BOS.Core.Objects.Workflow.IWfInParameter: the workflow's input to an operation callback, carrying the operation's result back.
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.Core.Objects.Workflow
{
    public interface IWfInParameter : IInParameter
    {
        IOperationResult OpResult { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.Operation.SubmitExcuteParameter: the parameter a caller hands a submit in its options (OperateOptionUtils.GetOperationParameter).
namespace Kingdee.BOS.Core.DynamicForm.Operation
{
    public class SubmitExcuteParameter
    {
        // Whether the submit saves the bills first.
        public bool NeedCallSave { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.Enum_TimingPoint: when a validation runs.
namespace Kingdee.BOS.Core.DynamicForm
{
    public enum Enum_TimingPoint
    {
        InOperation,
        Save,
        BeforeSubmit,
        ValidateWhenExecuteOperation,
        TimingPoint_2
    }
}

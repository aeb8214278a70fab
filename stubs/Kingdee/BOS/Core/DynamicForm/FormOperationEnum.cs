// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.FormOperationEnum: the standard operations; a name's text is the operation's number.
namespace Kingdee.BOS.Core.DynamicForm
{
    public enum FormOperationEnum
    {
        Add,
        Save,
        Tempsave,
        Draft,
        Submit,
        Audit,
        UnAudit,
        Cancel,
        UnCancel,
        Delete,
        Copy,
        Push,
        ConvertToNew,
        LinkQuery,
        GetUpstreamSourceData,
        PushToCooperation,
        PopToCooperation,
        PullFromCooperation,
        BackToCooperation
    }
}

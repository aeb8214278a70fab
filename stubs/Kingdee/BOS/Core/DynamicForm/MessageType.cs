// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.MessageType: the kind of an operation result message.
namespace Kingdee.BOS.Core.DynamicForm
{
    public enum MessageType
    {
        Normal,
        Warning,
        Error,
        Fatal,
        PromptSuccessful,
        StatusMessage,
        InvFormStateChangeInfo,
        KdSimpleMessage
    }
}

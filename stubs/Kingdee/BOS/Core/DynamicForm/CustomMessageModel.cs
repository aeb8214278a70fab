// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.CustomMessageModel: the message a plug-in sets on an operation result to replace its summary.
namespace Kingdee.BOS.Core.DynamicForm
{
    public class CustomMessageModel
    {
        public string SummaryMessage { get; set; }
    }
}

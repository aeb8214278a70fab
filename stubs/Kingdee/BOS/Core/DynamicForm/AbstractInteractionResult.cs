// Stand-in for the platform's Kingdee.BOS.Core.DynamicForm.AbstractInteractionResult: an operation result that may carry a request to confirm.
using Kingdee.BOS.Core.Interaction;

namespace Kingdee.BOS.Core.DynamicForm
{
    public abstract class AbstractInteractionResult
    {
        public InteractionContext InteractionContext { get; set; }

        public string Sponsor { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Interaction.InteractionContext: what an operation asks its caller to confirm.
using Kingdee.BOS.Orm;

namespace Kingdee.BOS.Core.Interaction
{
    public class InteractionContext
    {
        public string SimpleMessage { get; set; }

        public OperateOption Option { get; set; }
    }
}

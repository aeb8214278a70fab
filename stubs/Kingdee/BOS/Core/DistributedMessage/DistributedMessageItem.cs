// Stand-in for the platform's Kingdee.BOS.Core.DistributedMessage.DistributedMessageItem: a message sent to every server of the cluster.
namespace Kingdee.BOS.Core.DistributedMessage
{
    public class DistributedMessageItem
    {
        public Context Context { get; set; }

        public string HandlerName { get; set; }

        public string Paras { get; set; }
    }
}

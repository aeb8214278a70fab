// Stand-in for the platform's Kingdee.BOS.Core.DistributedMessage.DistributedMessageHandlerProvider: the registry of cluster message handlers, keyed by their names.
using System;
using System.Collections.Concurrent;

namespace Kingdee.BOS.Core.DistributedMessage
{
    public abstract class DistributedMessageHandlerProvider : IDistributedMessageHandlerProvider
    {
        private static readonly ConcurrentDictionary<string, IDistributedMessageHandler> Handlers = new ConcurrentDictionary<string, IDistributedMessageHandler>(StringComparer.OrdinalIgnoreCase);

        protected static void Register(Type type)
        {
            IDistributedMessageHandler handler = Activator.CreateInstance(type) as IDistributedMessageHandler;
            if (handler != null)
            {
                Handlers[handler.Name] = handler;
            }
        }

        public IDistributedMessageHandler GetHandler(string name)
        {
            IDistributedMessageHandler handler;
            return name != null && Handlers.TryGetValue(name, out handler) ? handler : null;
        }
    }
}

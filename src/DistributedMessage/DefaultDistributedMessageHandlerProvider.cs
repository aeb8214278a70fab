/*
 * The static constructor registers one handler type by its assembly-qualified name and then
 * creates the shared Instance used to resolve handlers by name.
 */
using Kingdee.BOS.Core.DistributedMessage;
using System;

namespace Kingdee.BOS.App.Core.DistributedMessage
{
    public class DefaultDistributedMessageHandlerProvider : DistributedMessageHandlerProvider
    {
        public static IDistributedMessageHandlerProvider Instance { get; private set; }

        static DefaultDistributedMessageHandlerProvider()
        {
            Register("Kingdee.BOS.App.MessageCenter.DistributedMessage.MessageNotifierDistributedMessageHandler,Kingdee.BOS.App.MessageCenter");
            Instance = new DefaultDistributedMessageHandlerProvider();
        }

        /// <summary>
        /// 注册
        /// </summary>
        private static void Register(string typeFullName)
        {
            // Type.GetType returns null when the type or its assembly cannot be loaded, and that
            // handler is then skipped without error.
            Type type = Type.GetType(typeFullName);
            if (type != null)
            {
                Register(type);
            }
        }
    }
}

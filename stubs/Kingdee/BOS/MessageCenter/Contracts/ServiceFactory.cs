// Stand-in for the platform's Kingdee.BOS.MessageCenter.Contracts.ServiceFactory: a contract that a class of
// Kingdee.BOS.App.Core implements resolves to it; the message centre's own services are not reachable here, so
// their calls answer as an unreachable message centre would (nothing sent, nothing found).
namespace Kingdee.BOS.MessageCenter.Contracts
{
    using System;
    using System.Collections;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;

    public static class ServiceFactory
    {
        public static T GetService<T>(Context ctx)
        {
            try
            {
                return Kingdee.BOS.Contracts.ServiceFactory.GetService<T>(ctx);
            }
            catch (NotSupportedException)
            {
                return (T)new UnreachableProxy(typeof(T)).GetTransparentProxy();
            }
        }

        public static IMessageSendService GetMessageSendService(Context ctx)
        {
            return GetService<IMessageSendService>(ctx);
        }

        // Every call returns an empty answer: false, zero, null text, an empty collection or a fresh result object.
        private class UnreachableProxy : RealProxy
        {
            public UnreachableProxy(Type contract)
                : base(contract)
            {
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = call.MethodBase as System.Reflection.MethodInfo;
                Type type = method == null ? typeof(void) : method.ReturnType;
                object result = null;
                if (type == typeof(void) || type == typeof(string))
                {
                    result = null;
                }
                else if (type.IsArray)
                {
                    result = Array.CreateInstance(type.GetElementType(), 0);
                }
                else if (type.IsValueType || (!type.IsAbstract && !type.IsInterface && type.GetConstructor(Type.EmptyTypes) != null))
                {
                    result = Activator.CreateInstance(type);
                }
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}

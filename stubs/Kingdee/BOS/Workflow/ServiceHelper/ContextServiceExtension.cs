// Stand-in for the platform's Context extension of Kingdee.BOS.Workflow.ServiceHelper: a service by its contract, for a context.
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.Workflow.ServiceHelper
{
    public static class ContextServiceExtension
    {
        public static T GetService<T>(this Context ctx)
        {
            return ServiceFactory.GetService<T>(ctx);
        }
    }
}

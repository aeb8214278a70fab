// Stand-in for the platform's Kingdee.BOS.Apm.ApmProxyHelper: creates plug-ins and services, wrapped for performance
// monitoring when it is on. Monitoring is off here, so the object itself is created.
using System;

namespace Kingdee.BOS.Apm
{
    public static class ApmProxyHelper
    {
        public static T CreateProxy<T>(Type type, params object[] args)
        {
            return (T)Activator.CreateInstance(type, args);
        }
    }
}

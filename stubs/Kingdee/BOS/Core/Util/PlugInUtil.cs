// Stand-in for the platform's Kingdee.BOS.Core.Util.PlugInUtil<T>: creates a plug-in from its class name; null when it cannot.
using System;

namespace Kingdee.BOS.Core.Util
{
    public static class PlugInUtil<T>
        where T : class
    {
        public static T CreatePlugIn(string className)
        {
            if (string.IsNullOrWhiteSpace(className))
            {
                return null;
            }
            try
            {
                Type type = TypesContainer.GetOrRegister(className);
                return type == null ? null : Activator.CreateInstance(type) as T;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Target.PlugIn.TargetPlugInHelper: creates a target plug-in from its registration.
using System;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Target.PlugIn
{
    public static class TargetPlugInHelper
    {
        // Null when the plug-in is off, has no class, or its class is not found or of another kind.
        public static T CreateWarnPlugIns<T>(Kingdee.BOS.Core.Metadata.FormElement.PlugIn plugIn) where T : class
        {
            if (plugIn == null || !plugIn.IsEnabled || string.IsNullOrWhiteSpace(plugIn.ClassName))
            {
                return null;
            }
            Type type = Type.GetType(plugIn.ClassName, false);
            if (type == null || !typeof(T).IsAssignableFrom(type))
            {
                return null;
            }
            return (T)Activator.CreateInstance(type);
        }
    }
}

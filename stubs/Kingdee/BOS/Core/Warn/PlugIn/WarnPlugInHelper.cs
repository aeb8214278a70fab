// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.WarnPlugInHelper: creates the enabled plug-ins registered on an alert object.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.FormElement;

namespace Kingdee.BOS.Core.Warn.PlugIn
{
    public static class WarnPlugInHelper
    {
        public static List<T> CreateWarnPlugIns<T>(List<Kingdee.BOS.Core.Metadata.FormElement.PlugIn> plugIns) where T : class
        {
            List<T> result = new List<T>();
            if (plugIns == null)
            {
                return result;
            }
            foreach (Kingdee.BOS.Core.Metadata.FormElement.PlugIn plugIn in plugIns.Where(x => x.IsEnabled).OrderBy(x => x.OrderId))
            {
                Type type = Type.GetType(plugIn.ClassName, false);
                T instance = type == null ? null : Activator.CreateInstance(type) as T;
                if (instance != null)
                {
                    result.Add(instance);
                }
            }
            return result;
        }
    }
}

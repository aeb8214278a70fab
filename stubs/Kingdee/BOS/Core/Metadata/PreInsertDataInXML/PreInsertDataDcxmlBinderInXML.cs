// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertDataInXML.PreInsertDataDcxmlBinderInXML: the binder of pre-insert XML scripts, and
// the look-up of the service that writes one kind of them: the class of this library implementing IPreInsertDataServiceInXML named after the kind
// ("SystemParameter" -> SystemParameterPreData), found by name as the server loads it.
using System;
using System.Linq;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Serialization;

namespace Kingdee.BOS.Core.Metadata.PreInsertDataInXML
{
    public class PreInsertDataDcxmlBinderInXML : DcxmlBinder
    {
        // Null when no such service is there.
        public static IPreInsertDataServiceInXML GetPIXServiceInstance(string type)
        {
            if (string.IsNullOrWhiteSpace(type))
            {
                return null;
            }
            Type serviceType = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetName().Name == "Kingdee.BOS.App.Core")
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.IsClass && !t.IsAbstract && typeof(IPreInsertDataServiceInXML).IsAssignableFrom(t)
                    && (string.Equals(t.Name, type, StringComparison.OrdinalIgnoreCase) || string.Equals(t.Name, type + "PreData", StringComparison.OrdinalIgnoreCase)));
            return serviceType == null ? null : (IPreInsertDataServiceInXML)Activator.CreateInstance(serviceType);
        }
    }
}

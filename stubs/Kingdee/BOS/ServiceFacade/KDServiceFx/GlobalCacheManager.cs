// Stand-in for the service facade's Kingdee.BOS.ServiceFacade.KDServiceFx.GlobalCacheManager (assembly Kingdee.BOS.ServiceFacade.KDServiceFx,
// resolved here by the host), which LightAnalysisService loads by name: the server-wide cache that holds values under keys for this process.
using System.Collections.Concurrent;

namespace Kingdee.BOS.ServiceFacade.KDServiceFx
{
    public class GlobalCacheManager
    {
        private static readonly ConcurrentDictionary<string, object> Values = new ConcurrentDictionary<string, object>();

        public bool TryAdd(string key, object value)
        {
            return Values.TryAdd(key, value);
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.KDHttpUtility.Get: reads a URL and takes its answer as JSON.
using Newtonsoft.Json;

namespace Kingdee.BOS.KDHttpUtility
{
    public static class Get
    {
        public static T GetJson<T>(string url)
        {
            return JsonConvert.DeserializeObject<T>(RequestUtility.HttpGet(url, 30000));
        }
    }
}

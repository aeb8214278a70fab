// Stand-in for the platform's Kingdee.BOS.Util.JsonUtil: JSON text of an object through Newtonsoft.Json; a reference back to an object being written is left out.
using Newtonsoft.Json;

namespace Kingdee.BOS.Util
{
    public static class JsonUtil
    {
        public static string Serialize(object value, bool indented = false)
        {
            return JsonConvert.SerializeObject(value, indented ? Formatting.Indented : Formatting.None, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.JSON.KDObjectConverter: JSON (de)serialisation through Newtonsoft.Json.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS.JSON
{
    public static class KDObjectConverter
    {
        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static T DeserializeObject<T>(string json)
        {
            return (T)DeserializeObject(json, typeof(T));
        }

        public static object DeserializeObject(string json, Type type)
        {
            // Blank text holds no value, as for JsonConvert: the caller keeps its defaults.
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            if (type == typeof(JSONObject) || type == typeof(JSONArray))
            {
                return JSONObject.FromToken(JToken.Parse(json));
            }
            return JsonConvert.DeserializeObject(json, type);
        }
    }
}

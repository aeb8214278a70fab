// Stand-in for the platform's Kingdee.BOS.JSON.JSONObject: a JSON object held as a dictionary, read and written as JSON text.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS.JSON
{
    public class JSONObject : Dictionary<string, object>
    {
        public JSONObject()
        {
        }

        public JSONObject(IDictionary<string, object> values)
            : base(values)
        {
        }

        // A missing key reads as null (callers test jsonObj["key"] == null), not as an error.
        public new object this[string key]
        {
            get { return this.Get(key); }
            set { base[key] = value; }
        }

        public static JSONObject Parse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new JSONObject();
            }
            return FromToken(JToken.Parse(json)) as JSONObject;
        }

        public void Put(string key, object value)
        {
            this[key] = value;
        }

        public object Get(string key)
        {
            return key != null && this.TryGetValue(key, out object value) ? value : null;
        }

        public JSONObject GetJSONObject(string key)
        {
            return this.Get(key) as JSONObject;
        }

        public string GetString(string key)
        {
            object value = this.Get(key);
            return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public long GetLong(string key)
        {
            object value = this.Get(key);
            return value == null ? 0L : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public bool GetBool(string key)
        {
            object value = this.Get(key);
            return value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public T GetValue<T>(string key, T defaultValue)
        {
            return this.TryGetValue(key, defaultValue, out T value) ? value : defaultValue;
        }

        public bool TryGetValue<T>(string key, T defaultValue, out T value)
        {
            value = defaultValue;
            object raw = this.Get(key);
            if (raw == null)
            {
                return false;
            }
            if (raw is T t)
            {
                value = t;
                return true;
            }
            try
            {
                Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                value = type == typeof(string) ? (T)(object)ToJsonText(raw) : (T)Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public JSONObject DeepClone()
        {
            return Parse(this.ToJSONString());
        }

        public string ToJSONString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override string ToString()
        {
            return this.ToJSONString();
        }

        internal static string ToJsonText(object value)
        {
            return value is string s ? s : JsonConvert.SerializeObject(value);
        }

        // JSON objects become JSONObject, arrays JSONArray and the rest plain values.
        internal static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JSONObject obj = new JSONObject();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        obj[property.Name] = FromToken(property.Value);
                    }
                    return obj;
                case JTokenType.Array:
                    JSONArray array = new JSONArray();
                    foreach (JToken item in (JArray)token)
                    {
                        array.Add(FromToken(item));
                    }
                    return array;
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}

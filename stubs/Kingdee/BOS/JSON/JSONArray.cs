// Stand-in for the platform's Kingdee.BOS.JSON.JSONArray: a JSON array held as a list, read and written as JSON text.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS.JSON
{
    public class JSONArray : List<object>
    {
        public JSONArray()
        {
        }

        public JSONArray(IEnumerable<object> items)
            : base(items)
        {
        }

        public JSONArray(string json)
        {
            if (!string.IsNullOrWhiteSpace(json))
            {
                foreach (JToken item in JArray.Parse(json))
                {
                    this.Add(JSONObject.FromToken(item));
                }
            }
        }

        public string ToJSONString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override string ToString()
        {
            return this.ToJSONString();
        }
    }
}

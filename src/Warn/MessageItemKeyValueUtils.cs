/*
 * Merges key/value pairs into a JSONObject without overwriting, and renders a JSONObject as a
 * string. The first merge parses two JSON strings and copies into the target the keys that the
 * second string has and the first lacks. The second merge copies the dictionary entries whose keys
 * the target lacks.
 */
using System;
using System.Collections.Generic;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.Warn
{
    public class MessageItemKeyValueUtils
    {
        public static void AddNewkeyValueToJson(string keyValue, string newKeyValue, JSONObject json)
        {
            // Identical strings are never parsed, and nothing is added.
            if (!keyValue.Equals(newKeyValue))
            {
                JSONObject returnJsonObj = WarnUtils.ParseJson(keyValue);
                JSONObject returnJsonModel = WarnUtils.ParseJson(newKeyValue);
                foreach (KeyValuePair<string, object> item in returnJsonModel)
                {
                    // With keyValue {"a":1} and newKeyValue {"a":2,"b":3}, only b:3 is written.
                    // The check is made against keyValue and not the target, so a key already in
                    // json can be overwritten.
                    if (!returnJsonObj.ContainsKey(item.Key))
                    {
                        json[item.Key] = item.Value;
                    }
                }
            }
        }

        public static void AddkeyValueToJson(Dictionary<string, string> keyValues, JSONObject json)
        {
            if (ObjectUtils.IsEmptyPrimaryKey(keyValues))
            {
                return;
            }
            foreach (KeyValuePair<string, string> kv in keyValues)
            {
                // Existing keys keep their values, so the first value written for a key wins.
                if (!json.ContainsKey(kv.Key))
                {
                    json[kv.Key] = kv.Value;
                }
            }
        }

        /// <param name="needSerializeKey">空位填充空格</param>
        public static string ToJSONString(JSONObject json, bool needSerializeKey = false)
        {
            // An empty object gives "", or " " when needSerializeKey is set, so a placeholder slot is
            // not left blank.
            if (ObjectUtils.IsEmptyPrimaryKey(json))
            {
                if (needSerializeKey)
                {
                    return " ";
                }
                return string.Empty;
            }

            return json.ToJSONString();
        }


       
    }
}

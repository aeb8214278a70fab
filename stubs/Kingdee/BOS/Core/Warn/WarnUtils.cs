// Stand-in for the platform's Kingdee.BOS.Core.Warn.WarnUtils: text helpers of the alert engine.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Metadata.GroupElement;
using Kingdee.BOS.Core.Warn.LlightApp;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Core.Warn
{
    public static class WarnUtils
    {
        public static JSONObject ParseJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new JSONObject();
            }
            return JSONObject.Parse(json);
        }

        public static void ReplaceLocaleValue(LocaleValue target, string key, LocaleValue value)
        {
            if (target == null)
            {
                return;
            }
            foreach (KeyValuePair<int, string> item in new List<KeyValuePair<int, string>>(target))
            {
                string text = value == null ? string.Empty : (value[item.Key] ?? string.Empty);
                target[item.Key] = (item.Value ?? string.Empty).Replace(key, text);
            }
        }

        public static void ReplaceLocaleValue(LocaleValue target, string key, string value)
        {
            if (target == null)
            {
                return;
            }
            foreach (KeyValuePair<int, string> item in new List<KeyValuePair<int, string>>(target))
            {
                target[item.Key] = (item.Value ?? string.Empty).Replace(key, value ?? string.Empty);
            }
        }

        public static string GetVeriableValueKeyString(string key)
        {
            return key + "_Code";
        }

        public static string GetContentText(string content, JSONObject values)
        {
            string text = content ?? string.Empty;
            if (values == null)
            {
                return text;
            }
            foreach (KeyValuePair<string, object> item in values)
            {
                text = text.Replace(item.Key, item.Value == null ? string.Empty : item.Value.ToString());
            }
            return text;
        }

        public static List<MemssageContentLine> GetCotentLine(string content, JSONObject values)
        {
            return GetContentText(content, values)
                .Split(new[] { "\r\n", "\n\r", "\r", "\n" }, StringSplitOptions.None)
                .Select(x => new MemssageContentLine { Text = x })
                .ToList();
        }

        // The sum kind of a display field's total setting (SUM, COUNT, MAX, MIN, AVG, any case); others sum.
        public static SumType GetSumType(string totalSet)
        {
            switch ((totalSet ?? string.Empty).Trim().ToUpperInvariant())
            {
                case "COUNT":
                    return SumType.Count;
                case "MAX":
                    return SumType.Max;
                case "MIN":
                    return SumType.Min;
                case "AVG":
                    return SumType.Avg;
                default:
                    return SumType.Sum;
            }
        }

        // The font colour of a message of that alert level: plain text, then blue, orange and red as the level rises.
        public static string GetLevleMessageColorRGBString(int level)
        {
            string[] colors = { "rgb(51,51,51)", "rgb(0,112,192)", "rgb(255,153,0)", "rgb(255,0,0)" };
            return colors[Math.Max(0, Math.Min(level, colors.Length - 1))];
        }
    }
}

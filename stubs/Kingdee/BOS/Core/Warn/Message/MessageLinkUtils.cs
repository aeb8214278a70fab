// Stand-in for the platform's Kingdee.BOS.Core.Warn.Message.MessageLinkUtils: puts a link text (e.g. a bill number) into alert texts and keeps the link data.
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Core.Warn.Message
{
    public static class MessageLinkUtils
    {
        public static string ReplaceContentFormatByLinkTag(string contentFormat, string tag)
        {
            return contentFormat;
        }

        public static LocaleValue ReplaceContentFormatByLinkTag(LocaleValue contentFormat, string tag)
        {
            return contentFormat;
        }

        public static string GetLinkContent(string content, string tag, string text)
        {
            return (content ?? string.Empty).Replace(tag, text);
        }

        public static LocaleValue GetLinkContent(LocaleValue content, string tag, string text)
        {
            if (content == null)
            {
                return null;
            }
            LocaleValue result = new LocaleValue();
            foreach (KeyValuePair<int, string> item in content.ToList())
            {
                result[item.Key] = (item.Value ?? string.Empty).Replace(tag, text);
            }
            return result;
        }

        public static JSONObject CreateLinkItem(string id, string text, JSONObject link)
        {
            JSONObject item = new JSONObject();
            item["Text"] = text;
            item["Link"] = link;
            JSONObject result = new JSONObject();
            result[id] = item;
            return result;
        }

        public static void AddItemToJsonObject(JSONObject source, JSONObject target)
        {
            if (source == null || target == null)
            {
                return;
            }
            foreach (KeyValuePair<string, object> item in source.ToList())
            {
                target[item.Key] = item.Value;
            }
        }
    }
}

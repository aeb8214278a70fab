// Stand-in for the platform's Kingdee.BOS.Util.ParameterUtils: reads of user and form parameter settings.
using System;
using System.Collections.Generic;
using Kingdee.BOS.JSON;

namespace Kingdee.BOS.Util
{
    public static class ParameterUtils
    {
        // The export settings are a JSON array of {key, value}; the head is merged unless "mergeHead" says false.
        public static bool GetExportUserInfoIsMergeHead(string exportSettingJson)
        {
            if (string.IsNullOrWhiteSpace(exportSettingJson))
            {
                return true;
            }
            foreach (object item in new JSONArray(exportSettingJson))
            {
                Dictionary<string, object> setting = item as Dictionary<string, object>;
                object value;
                if (setting != null && setting.ContainsKey("key") && Convert.ToString(setting["key"]) == "mergeHead" && setting.TryGetValue("value", out value))
                {
                    bool merge;
                    return !bool.TryParse(Convert.ToString(value), out merge) || merge;
                }
            }
            return true;
        }
    }
}

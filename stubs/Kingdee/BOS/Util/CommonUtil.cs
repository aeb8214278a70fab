// Stand-in for the platform's Kingdee.BOS.Util.CommonUtil: the server's settings and paths.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Kingdee.BOS.Util
{
    public static class CommonUtil
    {
        public static string GetTypeKeyConfig(string key)
        {
            return KDConfiguration.GetValue(key);
        }

        // The settings of the running program, by key.
        public static Dictionary<string, string> GetTypeConfig(Type type)
        {
            return KDConfiguration.AppSettings.AllKeys.ToDictionary(k => k, k => KDConfiguration.AppSettings[k].Value);
        }

        public static string GetPathParent(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            if (Uri.TryCreate(path, UriKind.Absolute, out Uri uri) && uri.IsFile)
            {
                path = uri.LocalPath;
            }
            return Path.GetDirectoryName(path.TrimEnd('/', '\\'));
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.Util.PathUtils: paths under the server's base directory.
using System;
using System.IO;
using System.Web;

namespace Kingdee.BOS.Util
{
    public static class PathUtils
    {
        public static string GetPhysicalPath(string relativePath)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            return string.IsNullOrEmpty(relativePath) ? root : Path.Combine(root, relativePath.TrimStart('~', '/', '\\'));
        }

        public static string GetPhysicalPath(string relativePath, string fileName)
        {
            return Path.Combine(GetPhysicalPath(relativePath), fileName);
        }

        // The part of a physical path below the base directory, in URL form ("/dir/file").
        public static string GetServerPath(string physicalPath)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            string path = physicalPath ?? string.Empty;
            if (path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(root.Length);
            }
            path = path.Replace('\\', '/');
            return path.StartsWith("/") ? path : "/" + path;
        }

        public static string UrlDecode(string value)
        {
            return HttpUtility.UrlDecode(value);
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.Util.CharCheckUtil: finds SQL and script keywords in a text, each found one followed by a comma.
using System.Linq;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.Util
{
    public static class CharCheckUtil
    {
        private static readonly string[] SqlKeys = { "select", "insert", "update", "delete", "drop", "truncate", "alter", "create", "exec", "execute", "declare", "union", "xp_cmdshell" };

        private static readonly string[] ScriptKeys = { "<script", "</script", "javascript:", "vbscript:", "<iframe", "onerror=", "onload=", "eval(" };

        public static string GetSqlKeys(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return string.Concat(SqlKeys.Where(k => Regex.IsMatch(text, "\\b" + Regex.Escape(k) + "\\b", RegexOptions.IgnoreCase)).Select(k => k + ","));
        }

        public static string GetScriptKeys(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            string compact = Regex.Replace(text, "\\s+", string.Empty).ToLowerInvariant();
            return string.Concat(ScriptKeys.Where(k => compact.Contains(k)).Select(k => k + ","));
        }
    }
}

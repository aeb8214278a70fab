// Stand-in for the platform's Kingdee.BOS.Util.RegexUtil: pattern tests on texts.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Kingdee.BOS.Util
{
    public static class RegexUtil
    {
        // The field keys an alert text names: "key" when the text holds a double quote, {key} otherwise.
        public static List<string> GetAlertMsgKeyword(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new List<string>();
            }
            string pattern = text.Contains('"') ? "\"(\\w+)\"" : "\\{(\\w+)\\}";
            return Regex.Matches(text, pattern).Cast<Match>().Select(m => m.Groups[1].Value).Distinct().ToList();
        }

        // Whether the key word stands inside an IN (...) list of the SQL.
        public static bool IsSqlInSentence(string sql, string keyWord)
        {
            if (string.IsNullOrEmpty(sql) || string.IsNullOrEmpty(keyWord))
            {
                return false;
            }
            return Regex.IsMatch(sql, "\\bIN\\s*\\(\\s*'?" + Regex.Escape(keyWord) + "'?\\s*\\)", RegexOptions.IgnoreCase);
        }

        public static bool IsEmail(string value)
        {
            return !string.IsNullOrWhiteSpace(value) && Regex.IsMatch(value, "^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$");
        }
    }
}

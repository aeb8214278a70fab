// Stand-in for the platform's Kingdee.BOS.Util.StringUtils: string helpers and the SQL text that joins an id-array parameter.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Kingdee.BOS.Util
{
    public static class StringUtils
    {
        private static readonly Random Rand = new Random();

        public static bool EqualsIgnoreCase(this string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        public static string FormatWithInvariant(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        // Two XML texts are equal when their documents are, whatever the layout; texts that are no XML compare as they are.
        public static bool EqualXmlString(this string xml1, string xml2)
        {
            if (string.Equals(xml1, xml2, StringComparison.Ordinal))
            {
                return true;
            }
            if (string.IsNullOrWhiteSpace(xml1) || string.IsNullOrWhiteSpace(xml2))
            {
                return false;
            }
            try
            {
                return XNode.DeepEquals(XDocument.Parse(xml1), XDocument.Parse(xml2));
            }
            catch (XmlException)
            {
                return false;
            }
        }

        public static bool IsInt(this string value)
        {
            return int.TryParse(value, out int _);
        }

        // The ids are bound as one array parameter (type 1 integers, 2 and 3 strings) and read back as
        // rows of column FID of the set "b"; withParentheses gives a derived table the caller names.
        public static string GetSqlWithCardinality(int count, string paramName = "@FID", int type = 1, bool withParentheses = true)
        {
            string sql = string.Format("SELECT b.FID FROM unnest({0}) b(FID)", paramName);
            return withParentheses ? "(" + sql + ")" : sql;
        }

        public static string JoinFilterString(this string filter1, string filter2, string joinOperator = "AND")
        {
            if (string.IsNullOrWhiteSpace(filter1))
            {
                return filter2 ?? string.Empty;
            }
            if (string.IsNullOrWhiteSpace(filter2))
            {
                return filter1;
            }
            return string.Format("({0}) {1} ({2})", filter1, joinOperator, filter2);
        }

        // Oracle XML columns come back with a trailing NUL or blanks; the text is cut at the end of the XML.
        public static string FixedOrcalXMLString(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return xml;
            }
            xml = xml.Trim('\0', ' ', '\r', '\n', '\t');
            int end = xml.LastIndexOf('>');
            return end >= 0 && end < xml.Length - 1 ? xml.Substring(0, end + 1) : xml;
        }

        public static string SubStr(string value, int start, int length)
        {
            if (string.IsNullOrEmpty(value) || start >= value.Length)
            {
                return string.Empty;
            }
            return value.Substring(start, Math.Min(length, value.Length - start));
        }

        // The part at position (from 1) of value split by separator ("a.b", 1, "." gives "a", 2 gives "b"); empty when there is no such part.
        public static string GetString(this string value, int position, string separator)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            string[] parts = value.Split(new[] { separator }, StringSplitOptions.None);
            return position >= 1 && position <= parts.Length ? parts[position - 1] : string.Empty;
        }

        public static string GetFirstString(IEnumerable<string> values)
        {
            return values.FirstOrDefault(v => !string.IsNullOrWhiteSpace(v)) ?? string.Empty;
        }

        public static string ReplaceFirst(string value, string oldValue, string newValue)
        {
            int index = string.IsNullOrEmpty(value) || string.IsNullOrEmpty(oldValue) ? -1 : value.IndexOf(oldValue, StringComparison.Ordinal);
            return index < 0 ? value : value.Substring(0, index) + newValue + value.Substring(index + oldValue.Length);
        }

        public static string GetRandomString()
        {
            lock (Rand)
            {
                const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
                return new string(Enumerable.Range(0, 8).Select(i => chars[Rand.Next(chars.Length)]).ToArray());
            }
        }
    }
}

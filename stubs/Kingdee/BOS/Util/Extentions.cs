// Stand-in for the platform's Kingdee.BOS.Util.Extentions: extension methods on bytes and enums.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Kingdee.BOS.Util
{
    public static class Extentions
    {
        public static T[] ToArray<T>(this System.Collections.IEnumerable items)
        {
            return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Cast<T>(items));
        }

        public static string GetUtf8String(this byte[] bytes)
        {
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        public static string ToBase64(this byte[] bytes)
        {
            return bytes == null ? null : Convert.ToBase64String(bytes);
        }

        public static byte[] Base64ToBytes(this string value)
        {
            return value == null ? null : Convert.FromBase64String(value);
        }

        public static string Get32MD5String(this string value)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty));
                return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        public static int ToInt(this Enum value)
        {
            return Convert.ToInt32(value);
        }
    }
}

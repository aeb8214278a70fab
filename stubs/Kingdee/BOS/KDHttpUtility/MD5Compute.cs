// Stand-in for the platform's Kingdee.BOS.KDHttpUtility.MD5Compute: the MD5 hash of a text (UTF-8) as hexadecimal.
using System.Security.Cryptography;
using System.Text;

namespace Kingdee.BOS.KDHttpUtility
{
    public static class MD5Compute
    {
        public static string GetMD5String(string value)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty));
                var sb = new StringBuilder();
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}

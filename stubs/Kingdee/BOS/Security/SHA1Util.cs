// Stand-in for the platform's Kingdee.BOS.Security.SHA1Util: the SHA-1 digest that signs a set of values.
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Kingdee.BOS.Security
{
    public static class SHA1Util
    {
        // The lower-case hex SHA-1 of the values joined in the order given.
        public static string GetSignature(string[] values)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(string.Concat(values ?? new string[0])));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}

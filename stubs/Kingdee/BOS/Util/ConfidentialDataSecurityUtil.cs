// Stand-in for the platform's Kingdee.BOS.Util.ConfidentialDataSecurityUtil: salts and one-way password hashes (SHA-256 here).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Kingdee.BOS.Util
{
    public static class ConfidentialDataSecurityUtil
    {
        private const string CurrentVersionPrefix = "V1$";

        // A fresh salt of the current hashing version.
        public static string ConfidentialDataSecurityKey
        {
            get { return CurrentVersionPrefix + Guid.NewGuid().ToString("N"); }
        }

        public static bool IsCurVerConfidentialDataSecurityKey(string salt)
        {
            return salt != null && salt.StartsWith(CurrentVersionPrefix, StringComparison.Ordinal);
        }

        public static string GenSecurityPW(string password, string salt)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes((salt ?? string.Empty) + (password ?? string.Empty)));
                return Convert.ToBase64String(hash);
            }
        }

        // The hash of the salt's version: the version travels in the salt, so this is the salted hash that verification compares.
        public static string GenVSecurityPW(string password, string salt)
        {
            return GenSecurityPW(password, salt);
        }
    }
}

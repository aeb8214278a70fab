// Stand-in for the platform's Kingdee.BOS.Util.AesEncrypUtils: SHA-256 hashes, hex text and AES-256 through System.Security.Cryptography.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Kingdee.BOS.Util
{
    public static class AesEncrypUtils
    {
        public static string GetSha256Hash(this string value)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Bytes2HexString(sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? string.Empty)));
            }
        }

        public static string Bytes2HexString(byte[] bytes)
        {
            return bytes == null ? null : string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        public static byte[] HexString2Bytes(string hex)
        {
            if (hex == null)
            {
                return null;
            }
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        // The key text is hashed to the 32-byte key; with no iv the first 16 bytes of that hash serve.
        // The cipher text is Base64 when base64 is set, hex otherwise.
        public static string Aes256Encrypt(string plainText, string key, byte[] iv, bool base64)
        {
            using (Aes aes = Create(key, iv))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                return base64 ? Convert.ToBase64String(cipher) : Bytes2HexString(cipher);
            }
        }

        public static string Aes256Decrypt(string cipherText, string key, byte[] iv, bool base64)
        {
            using (Aes aes = Create(key, iv))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] cipher = base64 ? Convert.FromBase64String(cipherText) : HexString2Bytes(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static Aes Create(string key, byte[] iv)
        {
            byte[] keyBytes;
            using (SHA256 sha = SHA256.Create())
            {
                keyBytes = sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
            }
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = keyBytes;
            aes.IV = iv ?? keyBytes.Take(16).ToArray();
            return aes;
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.Util.EncryptTool: encrypts field values stored in the database.
// Values are encrypted with AES under a key made from the data centre's secret key; the same value always
// gives the same text, so encrypted columns can still be searched by equality.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Kingdee.BOS.Util
{
    public class EncryptTool
    {
        public EncryptTool(Context ctx)
        {
            this.SecretKey = ctx == null ? string.Empty : (ctx.DBId ?? string.Empty);
        }

        public string SecretKey { get; private set; }

        public object Encrypt(object val, int encryptionType, bool isString)
        {
            string text = val == null ? null : Convert.ToString(val);
            if (string.IsNullOrEmpty(text))
            {
                return val;
            }
            using (Aes aes = this.CreateAes())
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        // A value that is not an encrypted text is given back as it is.
        public object Descryption(object val, int encryptionType, bool isString)
        {
            string text = val == null ? null : Convert.ToString(val);
            if (string.IsNullOrEmpty(text))
            {
                return val;
            }
            try
            {
                using (Aes aes = this.CreateAes())
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] cipher = Convert.FromBase64String(text);
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
                }
            }
            catch (FormatException)
            {
                return val;
            }
            catch (CryptographicException)
            {
                return val;
            }
        }

        private Aes CreateAes()
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(this.SecretKey));
            }
            aes.IV = new byte[16];
            return aes;
        }
    }
}

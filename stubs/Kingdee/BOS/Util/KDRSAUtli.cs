// Stand-in for the platform's Kingdee.BOS.Util.KDRSAUtli: RSA signatures with keys in XML form.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Kingdee.BOS.Util
{
    public static class KDRSAUtli
    {
        // The SHA1 signature of the UTF-8 text, by the private key, in Base64.
        public static string Sign(string data, string xmlPrivateKey)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(xmlPrivateKey);
                return Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(data), new SHA1CryptoServiceProvider()));
            }
        }

        // Checks a Base64 SHA1 signature of the text (UTF-8 unless an encoding is given) against the public key.
        public static bool VerifySign(string xmlPublicKey, string data, string signData, Encoding encoding)
        {
            if (data == null || string.IsNullOrEmpty(signData))
            {
                return false;
            }
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(xmlPublicKey);
                    return rsa.VerifyData((encoding ?? Encoding.UTF8).GetBytes(data), new SHA1CryptoServiceProvider(), Convert.FromBase64String(signData));
                }
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}

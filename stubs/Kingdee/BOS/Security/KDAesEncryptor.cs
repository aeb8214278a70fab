// Stand-in for the platform's Kingdee.BOS.Security.KDAesEncryptor: the keyed encryption of licence and allowance
// values is the licence component's, which is not here; every call fails, as the callers allow for.
using System;

namespace Kingdee.BOS.Security
{
    public static class KDAesEncryptor
    {
        public static byte[] Encrypt(byte[] value, string password)
        {
            throw new NotSupportedException("stand-in: KDAesEncryptor.Encrypt");
        }

        public static byte[] Decrypt(byte[] value, string password)
        {
            throw new NotSupportedException("stand-in: KDAesEncryptor.Decrypt");
        }
    }
}

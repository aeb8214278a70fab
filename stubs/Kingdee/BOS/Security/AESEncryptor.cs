// Stand-in for the platform's Kingdee.BOS.Security.AESEncryptor: the platform's keyed encryption of stored secrets; its key scheme is
// the platform's own and is not here, so decrypting fails (secrets this stand-in writes are stored plain).
using System;

namespace Kingdee.BOS.Security
{
    public class AESEncryptor
    {
        public AESEncryptor(string keyName)
        {
            this.KeyName = keyName;
        }

        public string KeyName { get; private set; }

        public byte[] Decrypt(byte[] value)
        {
            throw new NotSupportedException("stand-in: AESEncryptor.Decrypt");
        }
    }
}

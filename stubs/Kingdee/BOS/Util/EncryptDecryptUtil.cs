// Stand-in for the platform's Kingdee.BOS.Util.EncryptDecryptUtil: the platform's own encoding of text sent by its client; not rebuilt here.
using System;

namespace Kingdee.BOS.Util
{
    public static class EncryptDecryptUtil
    {
        public static object Decode(string value)
        {
            throw new NotSupportedException("stand-in: EncryptDecryptUtil.Decode");
        }
    }
}

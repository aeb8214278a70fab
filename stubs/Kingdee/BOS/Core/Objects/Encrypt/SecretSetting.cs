// Stand-in for the platform's Kingdee.BOS.Core.Objects.Encrypt.SecretSetting: the root and data keys of field encryption and where they are kept.
namespace Kingdee.BOS.Core.Objects.Encrypt
{
    public class SecretSetting
    {
        // 0: keys kept in the database; 1: keys kept in files.
        public int EncryptType { get; set; }

        public string RootSecretKey { get; set; }

        public string DataSecretKey { get; set; }

        public string DataSecretPath { get; set; }

        public string[] FilePathParts { get; set; }
    }
}

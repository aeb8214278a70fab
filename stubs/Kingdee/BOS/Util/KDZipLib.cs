// Stand-in for the platform's Kingdee.BOS.Util.KDZipLib: compresses bytes (gzip).
using System.IO;
using System.IO.Compression;

namespace Kingdee.BOS.Util
{
    public class KDZipLib
    {
        public byte[] Zip(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var zip = new GZipStream(output, CompressionMode.Compress))
                {
                    zip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        // Packs files into one zip file.
        public static void ZipFiles(string zipFilePath, string[] filePaths)
        {
            throw new System.NotSupportedException("stand-in: KDZipLib.ZipFiles");
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.Util.FileUtil: file helpers of the server.
using System.IO;

namespace Kingdee.BOS.Util
{
    public static class FileUtil
    {
        // Deletes the file when it is there.
        public static void DeleteFile(string path)
        {
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}

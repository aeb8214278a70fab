// Stand-in for the platform's Kingdee.Xuntong.Util.FileUtil: packs HTML or a file as the zip attachment of a mobile chat platform message.
using System;

namespace Kingdee.Xuntong.Util
{
    public static class FileUtil
    {
        public static string GetZipFileFromHtmlContent(string html, string tempZipPath)
        {
            throw new NotSupportedException("stand-in: FileUtil.GetZipFileFromHtmlContent");
        }

        public static string GetZipFileFromFile(string filePath, string tempZipPath)
        {
            throw new NotSupportedException("stand-in: FileUtil.GetZipFileFromFile");
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.FileServer.Core.KDFile: a file kept by the file server (a row of T_BAS_FileServerFileInfo).
using System;

namespace Kingdee.BOS.FileServer.Core
{
    [Serializable]
    public class KDFile
    {
        public string ID { get; set; }

        public string dbid { get; set; }

        public string FileServerDirId { get; set; }

        public string Name { get; set; }

        public string Location { get; set; }

        public string RelativePath { get; set; }

        public DateTime CreateTime { get; set; }

        public int UserId { get; set; }

        public long FileSize { get; set; }

        public bool IsCompleted { get; set; }

        public string swflocation { get; set; }

        public int SwfCount { get; set; }

        public string PreviewFilePath { get; set; }

        public int FileStorage { get; set; }

        public int FileServerId { get; set; }

        public string ThumbnailId { get; set; }

        public string suffix { get; set; }

        public string swfDirPath { get; set; }

        public string ThumbNailPath { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.FileServer.Core.Object.TFileInfo: which file of the file server is meant, and for whom.
namespace Kingdee.BOS.FileServer.Core.Object
{
    public class TFileInfo
    {
        public string FileId { get; set; }

        public Context CTX { get; set; }
    }
}

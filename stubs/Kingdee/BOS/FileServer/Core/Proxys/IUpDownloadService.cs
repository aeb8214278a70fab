// Stand-in for the platform's Kingdee.BOS.FileServer.Core.Proxys.IUpDownloadService: uploads to and downloads from the file server.
using Kingdee.BOS.FileServer.Core.Object;

namespace Kingdee.BOS.FileServer.Core.Proxys
{
    public interface IUpDownloadService
    {
        byte[] GetFileData(TFileInfo fileInfo);
    }
}

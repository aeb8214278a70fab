// Stand-in for the platform's Kingdee.BOS.FileServer.Core.FileServiceContainer: the client of the file server, which no
// machine here runs; reading a file fails loudly.
using System;
using Kingdee.BOS.FileServer.Core.Object;
using Kingdee.BOS.FileServer.Core.Proxys;

namespace Kingdee.BOS.FileServer.Core
{
    public static class FileServiceContainer
    {
        public static IUpDownloadService GetUpDownloadService()
        {
            return new UnreachableUpDownloadService();
        }

        private class UnreachableUpDownloadService : IUpDownloadService
        {
            public byte[] GetFileData(TFileInfo fileInfo)
            {
                throw new NotSupportedException("stand-in: IUpDownloadService.GetFileData");
            }
        }
    }
}

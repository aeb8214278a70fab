// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ServicePlugIn.Args.GetMetadataResourceArgs: asks a plug-in for the texts of its metadata in one locale.
using System;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.Core.Metadata.ServicePlugIn.Args
{
    public class GetMetadataResourceArgs : EventArgs
    {
        public GetMetadataResourceArgs(int localeId)
        {
            this.LocaleId = localeId;
        }

        public int LocaleId { get; private set; }

        public ResourceData ResourceData { get; set; }
    }
}

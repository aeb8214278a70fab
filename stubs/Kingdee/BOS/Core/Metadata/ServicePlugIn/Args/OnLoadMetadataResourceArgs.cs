// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ServicePlugIn.Args.OnLoadMetadataResourceArgs: hands a plug-in the texts of one locale to put into its metadata.
using System;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.Core.Metadata.ServicePlugIn.Args
{
    public class OnLoadMetadataResourceArgs : EventArgs
    {
        public OnLoadMetadataResourceArgs(ResourceData resource, int localeId)
        {
            this.Resource = resource;
            this.LocaleId = localeId;
        }

        public ResourceData Resource { get; private set; }

        public int LocaleId { get; private set; }
    }
}

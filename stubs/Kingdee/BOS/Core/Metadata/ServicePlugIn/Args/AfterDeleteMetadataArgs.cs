// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ServicePlugIn.Args.AfterDeleteMetadataArgs: the metadata just deleted, for a function interface plug-in.
using System;

namespace Kingdee.BOS.Core.Metadata.ServicePlugIn.Args
{
    public class AfterDeleteMetadataArgs : EventArgs
    {
        public AbstractBusinessMetadata Metadata { get; set; }

        public Context Context { get; set; }
    }
}

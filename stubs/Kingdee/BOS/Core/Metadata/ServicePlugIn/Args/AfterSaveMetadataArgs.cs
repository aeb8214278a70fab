// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ServicePlugIn.Args.AfterSaveMetadataArgs: the metadata just saved, for a function interface plug-in.
using System;

namespace Kingdee.BOS.Core.Metadata.ServicePlugIn.Args
{
    public class AfterSaveMetadataArgs : EventArgs
    {
        public AbstractBusinessMetadata Metadata { get; set; }

        public Context Context { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ServicePlugIn.Args.BeforeSaveMetadataArgs: a metadata save a plug-in may stop, with the reasons.
using System.ComponentModel;

namespace Kingdee.BOS.Core.Metadata.ServicePlugIn.Args
{
    public class BeforeSaveMetadataArgs : CancelEventArgs
    {
        public Context Context { get; set; }

        public PropertyCheckResult CheckResultes { get; set; }
    }
}

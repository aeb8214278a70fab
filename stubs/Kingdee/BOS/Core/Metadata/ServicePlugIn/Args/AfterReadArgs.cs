// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ServicePlugIn.Args.AfterReadArgs: the event of a metadata service plug-in after the metadata is read.
using System;

namespace Kingdee.BOS.Core.Metadata.ServicePlugIn.Args
{
    public class AfterReadArgs : EventArgs
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ServicePlugIn.Args.SerializingArgs: the XML a plug-in writes its metadata as.
using System;

namespace Kingdee.BOS.Core.Metadata.ServicePlugIn.Args
{
    public class SerializingArgs : EventArgs
    {
        public string Xml { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ServicePlugIn.Args.DeserializationArgs: the XML a plug-in reads metadata from, and the metadata read.
using System;

namespace Kingdee.BOS.Core.Metadata.ServicePlugIn.Args
{
    public class DeserializationArgs : EventArgs
    {
        public DeserializationArgs(string xml)
        {
            this.Xml = xml;
        }

        public string Xml { get; private set; }

        public AbstractBusinessMetadata Metadata { get; set; }
    }
}

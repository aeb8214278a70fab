// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ServicePlugIn.Args.AfterMetaReadArgs: the form metadata just read, for an extension plug-in.
using System;

namespace Kingdee.BOS.Core.Metadata.ServicePlugIn.Args
{
    public class AfterMetaReadArgs : EventArgs
    {
        public AfterMetaReadArgs(FormMetadata metaData, Context context)
        {
            this.MetaData = metaData;
            this.Context = context;
        }

        public FormMetadata MetaData { get; private set; }

        public Context Context { get; private set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.BeforeFieldMappingEventArgs: before fields are mapped; a plug-in asks here for the per-field mapping event.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class BeforeFieldMappingEventArgs : EventArgs
    {
        public bool FireFieldMappingEvent { get; set; }
    }
}

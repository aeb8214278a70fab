// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args.ParseFilterEventArgs: the filter policy's SQL; a plug-in may change it and describe its change.
using System;

namespace Kingdee.BOS.Core.Metadata.ConvertElement.PlugIn.Args
{
    public class ParseFilterEventArgs : EventArgs
    {
        public ParseFilterEventArgs(Context context, BusinessInfo sourceBusinessInfo, string filterPolicySQL)
        {
            this.Context = context;
            this.SourceBusinessInfo = sourceBusinessInfo;
            this.FilterPolicySQL = filterPolicySQL;
        }

        public Context Context { get; private set; }

        public BusinessInfo SourceBusinessInfo { get; private set; }

        public string FilterPolicySQL { get; set; }

        public string PlugFilterDesc { get; set; }
    }
}

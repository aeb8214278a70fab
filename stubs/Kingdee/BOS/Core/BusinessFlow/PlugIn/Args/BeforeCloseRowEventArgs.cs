// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.PlugIn.Args.BeforeCloseRowEventArgs: lets plug-ins cancel the close handling of a source row.
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.BusinessFlow.PlugIn.Args
{
    public class BeforeCloseRowEventArgs : WriteBackRowEventArgs
    {
        public Field SourceCloseField { get; set; }

        public bool Cancel { get; set; }
    }
}

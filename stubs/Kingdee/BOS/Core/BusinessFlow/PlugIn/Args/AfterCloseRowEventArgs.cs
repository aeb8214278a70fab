// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.PlugIn.Args.AfterCloseRowEventArgs: raised after a source row's close status was set, with the old and new statuses.
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.BusinessFlow.PlugIn.Args
{
    public class AfterCloseRowEventArgs : WriteBackRowEventArgs
    {
        public Field SourceCloseField { get; set; }

        public string EntryCloseFieldStatus { get; set; }

        public string BillCloseFieldStatus { get; set; }

        public string EntryOldCloseFieldStatus { get; set; }

        public string BillOldCloseFieldStatus { get; set; }
    }
}

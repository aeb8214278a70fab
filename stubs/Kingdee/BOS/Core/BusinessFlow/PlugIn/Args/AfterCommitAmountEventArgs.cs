// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.PlugIn.Args.AfterCommitAmountEventArgs: raised after a write-back added its amount to a source row.
using Kingdee.BOS.BusinessEntity.BusinessFlow;
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.BusinessFlow.PlugIn.Args
{
    public class AfterCommitAmountEventArgs : WriteBackRowEventArgs
    {
        public Field SourceCommitField { get; set; }

        public WSRow<Id> WriteBackSourceRow { get; set; }
    }
}

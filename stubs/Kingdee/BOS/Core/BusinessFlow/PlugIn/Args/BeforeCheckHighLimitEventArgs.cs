// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.PlugIn.Args.BeforeCheckHighLimitEventArgs: lets plug-ins cancel or change the excess check of a source row.
namespace Kingdee.BOS.Core.BusinessFlow.PlugIn.Args
{
    public class BeforeCheckHighLimitEventArgs : WriteBackRowEventArgs
    {
        public bool Cancel { get; set; }

        // Check even where the rule would skip it, only at the last write of a batch, or with
        // this formula instead of the rule's.
        public bool MustCheck { get; set; }

        public bool OnlyCheckAtLastTime { get; set; }

        public string ExcessCheckFormula { get; set; }
    }
}

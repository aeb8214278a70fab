// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintCrossEntry: one action (print job) of a cross-site print task.
namespace Kingdee.BOS.Core.NotePrint
{
    public class PrintCrossEntry
    {
        public string PrintCrossId { get; set; }

        public string ActionKey { get; set; }
    }
}

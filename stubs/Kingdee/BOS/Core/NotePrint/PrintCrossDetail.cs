// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintCrossDetail: a range of a cross-site print task's pages kept in one file.
using System;

namespace Kingdee.BOS.Core.NotePrint
{
    public class PrintCrossDetail
    {
        public string TaskId { get; set; }

        public string ActionKey { get; set; }

        // The first and last page sequence, and the name of the file holding them.
        public Tuple<int, int, string> PrintData { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintOperationResult: which bills a print request prints with which template, or why none.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.NotePrint
{
    public class PrintOperationResult
    {
        public List<PrintOperationItem> PrintItems { get; set; } = new List<PrintOperationItem>();

        public bool Success { get; set; }

        public string ErrMessage { get; set; }
    }
}

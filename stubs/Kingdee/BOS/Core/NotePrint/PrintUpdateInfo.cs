// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintUpdateInfo: the last print time and printer written to a bill (unset when the form has no such field).
using System;

namespace Kingdee.BOS.Core.NotePrint
{
    public class PrintUpdateInfo
    {
        public DateTime? PrintDateTime { get; set; }

        public long? Printer { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintJob: a print job of a form: the bills and templates it prints, or data given in place of bills.
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.NotePrint
{
    public class PrintJob
    {
        public string FormId { get; set; }

        public List<PrintJobItem> PrintJobItems { get; set; } = new List<PrintJobItem>();

        // Rows printed as they are, instead of rows read by bill id.
        public DynamicObjectCollection UserDefineData { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintRequest: the bills of a form to print (or view).
using System.Collections.Generic;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.Core.NotePrint
{
    public class PrintRequest
    {
        public string FormId { get; set; }

        // The form's business info; loaded from FormId when not given.
        public BusinessInfo BillBusinessInfo { get; set; }

        public List<string> BillIds { get; set; } = new List<string>();

        public PrintOperation PrintOperation { get; set; }
    }
}

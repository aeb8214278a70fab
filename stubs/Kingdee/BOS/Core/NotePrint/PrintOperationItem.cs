// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintOperationItem: bills printed with one template.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.NotePrint
{
    public class PrintOperationItem
    {
        public List<string> BillIds { get; set; } = new List<string>();

        public string TemplateId { get; set; }

        public string TemplateName { get; set; }
    }
}

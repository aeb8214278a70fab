// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PrintJobItem: one bill printed with one template.
namespace Kingdee.BOS.Core.NotePrint
{
    public class PrintJobItem
    {
        public PrintJobItem()
        {
        }

        public PrintJobItem(string billId, string templateId)
        {
            this.BillId = billId;
            this.TemplateId = templateId;
        }

        public string BillId { get; set; }

        public string TemplateId { get; set; }
    }
}

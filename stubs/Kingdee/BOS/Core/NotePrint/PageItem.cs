// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PageItem: one item a printed page is made of (a bill, or data given in memory).
namespace Kingdee.BOS.Core.NotePrint
{
    public class PageItem
    {
        public string TemplateId { get; set; }
    }
}

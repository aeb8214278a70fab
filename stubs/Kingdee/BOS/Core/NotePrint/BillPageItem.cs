// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.BillPageItem: a page item printing a stored bill by its id.
namespace Kingdee.BOS.Core.NotePrint
{
    public class BillPageItem : PageItem
    {
        public string BillId { get; set; }
    }
}

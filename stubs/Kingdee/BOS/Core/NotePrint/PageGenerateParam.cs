// Stand-in for the platform's Kingdee.BOS.Core.NotePrint.PageGenerateParam: the pages of a form to generate, one item a page.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.NotePrint
{
    public class PageGenerateParam
    {
        public string FormId { get; set; }

        public List<PageItem> ItemList { get; set; } = new List<PageItem>();
    }
}

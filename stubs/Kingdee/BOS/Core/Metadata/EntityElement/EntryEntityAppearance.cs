// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EntityElement.EntryEntityAppearance: how an entry entity (a grid) is shown on a layout.
namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public class EntryEntityAppearance : EntityAppearance
    {
        public BarDataManager Menu { get; set; }

        public string ColPagerKey { get; set; }

        public int PageCols { get; set; }

        public int AllowSplitPageCol { get; set; }
    }
}

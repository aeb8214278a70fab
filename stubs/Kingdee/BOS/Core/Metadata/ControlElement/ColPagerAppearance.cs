// Stand-in for the platform's Kingdee.BOS.Core.Metadata.ControlElement.ColPagerAppearance: a control that pages the columns of an entry grid.
namespace Kingdee.BOS.Core.Metadata.ControlElement
{
    public class ColPagerAppearance : ControlAppearance
    {
        // The entry whose columns it pages.
        public string CtrlEntityKey { get; set; }

        public int PageCols { get; set; }
    }
}

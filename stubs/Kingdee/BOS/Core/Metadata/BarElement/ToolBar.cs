// Stand-in for the platform's Kingdee.BOS.Core.Metadata.BarElement.ToolBar: a tool bar, the parent that bar item links name.
namespace Kingdee.BOS.Core.Metadata.BarElement
{
    public class ToolBar : BarItem
    {
        public ToolBar(string key)
            : base(key)
        {
        }
    }
}

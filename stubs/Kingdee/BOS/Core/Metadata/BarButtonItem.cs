// Stand-in for the platform's Kingdee.BOS.Core.Metadata.BarButtonItem: a button of a menu or tool bar.
using Kingdee.BOS.Core.Metadata.BarElement;

namespace Kingdee.BOS.Core.Metadata
{
    public class BarButtonItem : BarItem
    {
        public BarButtonItem()
        {
        }

        public BarButtonItem(string key)
            : base(key)
        {
        }
    }
}

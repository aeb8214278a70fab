// Stand-in for the platform's Kingdee.BOS.Core.Metadata.BarElement.BarItemLink: where a bar item is placed (the bar or item it sits under).
namespace Kingdee.BOS.Core.Metadata.BarElement
{
    public class BarItemLink
    {
        public string BarItemKey { get; set; }

        public string ParentKey { get; set; }
    }
}

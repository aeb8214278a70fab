// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SelectorLotItemInfo: a selected field that is the text of a lot field.
namespace Kingdee.BOS.Core.Metadata
{
    public class SelectorLotItemInfo : SelectorItemInfo
    {
        public SelectorLotItemInfo(string key)
            : base(key)
        {
        }
    }
}

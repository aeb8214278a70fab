// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SelectorBaseDataTextItemInfo: a selected field that is the text of a base-data text field.
namespace Kingdee.BOS.Core.Metadata
{
    public class SelectorBaseDataTextItemInfo : SelectorItemInfo
    {
        public SelectorBaseDataTextItemInfo(string key)
            : base(key)
        {
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SelectorSimpleItemInfo: a selected field that is a plain column of the form.
namespace Kingdee.BOS.Core.Metadata
{
    public class SelectorSimpleItemInfo : SelectorItemInfo
    {
        public SelectorSimpleItemInfo(string key)
            : base(key)
        {
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SelectorLargeTextItemInfo: a selected field that is a large text column.
namespace Kingdee.BOS.Core.Metadata
{
    public class SelectorLargeTextItemInfo : SelectorItemInfo
    {
        public SelectorLargeTextItemInfo(string key)
            : base(key)
        {
        }

        public System.Type PropertyType { get; set; } = typeof(string);
    }
}

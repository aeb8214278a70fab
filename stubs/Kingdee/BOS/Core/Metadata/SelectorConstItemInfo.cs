// Stand-in for the platform's Kingdee.BOS.Core.Metadata.SelectorConstItemInfo: a constant a query selects as it is, such as "1".
namespace Kingdee.BOS.Core.Metadata
{
    public class SelectorConstItemInfo : SelectorItemInfo
    {
        public SelectorConstItemInfo(string value)
            : base(value)
        {
        }

        public System.Type PropertyType { get; set; } = typeof(string);
    }
}

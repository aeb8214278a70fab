// Stand-in for the platform's Kingdee.BOS.Core.Metadata.OQLFilterItem: one condition of an OQLFilter, a SQL filter on an entity.
namespace Kingdee.BOS.Core.Metadata
{
    public class OQLFilterItem
    {
        public string EntityKey { get; set; }

        public string FilterString { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.OQLFilterHeadEntityItem: a condition of an OQLFilter on the head entity.
namespace Kingdee.BOS.Core.Metadata
{
    public class OQLFilterHeadEntityItem : OQLFilterItem
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.FilterEntity: an entity a filter scheme selects.
namespace Kingdee.BOS.Core.CommonFilter
{
    public class FilterEntity
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.SortRow: a sort row of a filter scheme.
namespace Kingdee.BOS.Core.CommonFilter
{
    public class SortRow
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.FilterObjectType: the kinds of settings a filter scheme stores.
namespace Kingdee.BOS.Core.CommonFilter
{
    public enum FilterObjectType
    {
        FilterRule = 0,
        OrderBy = 1,
        ShowColumn = 2,
        QuerySet = 3,
        Summary = 4,
        Group = 5
    }
}

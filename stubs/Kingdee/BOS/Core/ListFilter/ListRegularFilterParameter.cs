// Stand-in for the platform's Kingdee.BOS.Core.ListFilter.ListRegularFilterParameter: the plain filter of a list, with no conditions of its own.
namespace Kingdee.BOS.Core.ListFilter
{
    public class ListRegularFilterParameter
    {
        public string Filter { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.OQLFilter: the conditions an ORM load selects its objects by.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata
{
    public class OQLFilter : List<OQLFilterItem>
    {
        public static OQLFilter CreateHeadEntityFilter(string filterString)
        {
            OQLFilter filter = new OQLFilter();
            filter.Add(new OQLFilterHeadEntityItem { FilterString = filterString });
            return filter;
        }
    }
}

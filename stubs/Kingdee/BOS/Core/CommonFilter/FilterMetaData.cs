// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.FilterMetaData: what the filter designer offers (the comparisons).
using System.Collections.Generic;

namespace Kingdee.BOS.Core.CommonFilter
{
    public class FilterMetaData
    {
        public List<CompareType> CompareTypes { get; set; } = new List<CompareType>();
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.CommonFilter.FilterLookUpField: a filter field read through a look-up field, and the column it shows.
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.CommonFilter
{
    public class FilterLookUpField : FilterField
    {
        public ILookUpField LookUpField { get; set; }

        public string SrcFieldName { get; set; }
    }
}

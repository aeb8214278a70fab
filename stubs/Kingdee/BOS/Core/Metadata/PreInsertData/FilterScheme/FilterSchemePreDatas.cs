// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.FilterScheme.FilterSchemePreDatas: the default filter schemes of a form.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData.FilterScheme
{
    public class FilterSchemePreDatas : AbstractPreInsertData
    {
        public string FormId { get; set; }

        public List<FilterSchemePreData> items { get; set; } = new List<FilterSchemePreData>();
    }
}

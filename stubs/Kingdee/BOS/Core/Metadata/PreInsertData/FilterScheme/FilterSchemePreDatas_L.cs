// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.FilterScheme.FilterSchemePreDatas_L: the default filter schemes of a form in one locale.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData.FilterScheme
{
    public class FilterSchemePreDatas_L : AbstractPreInsertData_L
    {
        public List<FilterSchemePreData_L> Items { get; set; } = new List<FilterSchemePreData_L>();

        public void Add(FilterSchemePreData_L item)
        {
            this.Items.Add(item);
        }
    }
}

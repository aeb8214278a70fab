// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.BillCodeRuleObjects_L: the code rules of a form in one locale.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class BillCodeRuleObjects_L : AbstractPreInsertData_L
    {
        public List<BillCodeRuleObject_L> Items { get; set; } = new List<BillCodeRuleObject_L>();

        public void Add(BillCodeRuleObject_L item)
        {
            this.Items.Add(item);
        }
    }
}

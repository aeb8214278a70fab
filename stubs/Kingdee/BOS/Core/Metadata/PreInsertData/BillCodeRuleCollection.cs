// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.BillCodeRuleCollection: the code rules of a form.
using System.Collections.Generic;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class BillCodeRuleCollection : AbstractPreInsertData
    {
        public List<BillCodeRuleObject> BillCodeRules { get; set; } = new List<BillCodeRuleObject>();

        public void Add(BillCodeRuleObject rule)
        {
            this.BillCodeRules.Add(rule);
        }
    }
}

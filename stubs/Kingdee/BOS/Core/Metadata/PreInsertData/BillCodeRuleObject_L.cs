// Stand-in for the platform's Kingdee.BOS.Core.Metadata.PreInsertData.BillCodeRuleObject_L: a bill code rule's name and description in one locale (T_BAS_BILLCODERULE_L).
using System;

namespace Kingdee.BOS.Core.Metadata.PreInsertData
{
    public class BillCodeRuleObject_L : AbstractPreInsertData_L
    {
        public string RuleID
        {
            get { return this.Id; }
        }

        public string PkId { get; set; }

        public string Description
        {
            get { return this.LocaleText("Description"); }
        }

        public override void SetValue(Orm.DataEntity.DynamicObject data)
        {
            base.SetValue(data);
            this.PkId = Guid.NewGuid().ToString();
        }
    }
}

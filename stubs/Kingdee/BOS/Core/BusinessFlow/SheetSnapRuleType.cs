// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.SheetSnapRuleType: the data type of one write-back rule of a snapshot row (table t_BF_Snap_Rule).
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow
{
    public class SheetSnapRuleType : DynamicObjectType
    {
        public SheetSnapRuleType()
            : base("t_BF_Snap_Rule", null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = "t_BF_Snap_Rule" })
        {
            this.RulePKIdProperty = this.RegisterSimpleProperty("FRulePKId", typeof(long), 0L, false, new SimplePropertyAttribute(true) { Alias = "FRulePKId" });
            this.FRuleInfoIdProperty = this.RegisterSimpleProperty("FRuleInfoId", typeof(int), 0, false, new SimplePropertyAttribute { Alias = "FRuleInfoId" });
            this.CurOperProperty = this.RegisterSimpleProperty("FCurOper", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FCurOper" });
            this.HisOperProperty = this.RegisterSimpleProperty("FHisOper", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FHisOper" });
            this.RValueInfosProperty = this.RegisterSimpleProperty("FRValueInfos", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FRValueInfos" });
            this.SRSProperty = this.RegisterCollectionProperty("SRS", new SheetSnapSRSType());
        }

        public DynamicProperty RulePKIdProperty { get; private set; }

        public DynamicProperty FRuleInfoIdProperty { get; private set; }

        public DynamicProperty CurOperProperty { get; private set; }

        public DynamicProperty HisOperProperty { get; private set; }

        public DynamicProperty RValueInfosProperty { get; private set; }

        public DynamicProperty SRSProperty { get; private set; }
    }
}

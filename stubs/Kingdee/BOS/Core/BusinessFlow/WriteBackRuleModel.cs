// Stand-in for the platform's Kingdee.BOS.Core.BusinessFlow.WriteBackRuleModel: a stored write-back rule (table T_BF_WRITEBACKRULE) with the rule it defines.
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.BusinessFlow
{
    public class WriteBackRuleModel : DynamicObject
    {
        public static readonly DynamicObjectType WriteBackRuleModelType = CreateType();

        public WriteBackRuleModel(DynamicObjectType dt)
            : base(dt)
        {
        }

        public WriteBackRuleElement DesignDefinition { get; set; }

        private static DynamicObjectType CreateType()
        {
            DynamicObjectType dt = new DynamicObjectType("WriteBackRuleModel", null, typeof(WriteBackRuleModel), DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = "T_BF_WRITEBACKRULE" });
            dt.RegisterSimpleProperty("Id", typeof(string), null, false, new SimplePropertyAttribute(true) { Alias = "FID" });
            dt.RegisterSimpleProperty("TargetFormId", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FTargetFormId" });
            return dt;
        }
    }
}

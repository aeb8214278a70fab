// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BillType.SimpleBillType: a bill type as a list of types shows it, with its parameters.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BillType
{
    public class SimpleBillType
    {
        public static SimpleBillType Create()
        {
            return new SimpleBillType();
        }

        public string Id { get; set; }

        public string Number { get; set; }

        public bool IsDefault { get; set; }

        public DynamicObject BillTypePara { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.BusinessEntity.BusinessFlow.SAmount: one amount a link row carries from a source field to a target field.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.BusinessEntity.BusinessFlow
{
    [DataEntityType]
    public class SAmount
    {
        [SimpleProperty]
        public string SFld { get; set; }

        [SimpleProperty]
        public string TFld { get; set; }

        [SimpleProperty]
        public decimal Val { get; set; }

        public SAmount Clone()
        {
            return (SAmount)this.MemberwiseClone();
        }
    }
}

/*
 * Holds, for one base-data field, the field metadata, its number string, the organization field
 * that governs it and the data object it was read from; the constructor fills every property
 * except OrgName.
 */
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core.Convertible.DefaultPolicy
{
    internal class FieldNoTakeInfo
    {
        public FieldNoTakeInfo(BaseDataField baseField, string fNumber, OrgField useOrg, DynamicObject dynObj)
        {
            TakeField = baseField;
            TakeFieldNumber = fNumber;
            UseOrg = useOrg;
            DynamicObj = dynObj;
        }

        public BaseDataField TakeField { get; set; }

        public string TakeFieldNumber { get; set; }

        public OrgField UseOrg { get; set; }

        public DynamicObject DynamicObj { get; set; }

        public string OrgName { get; set; }
    }
}

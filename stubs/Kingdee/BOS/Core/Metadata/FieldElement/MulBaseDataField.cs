// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.MulBaseDataField: a field referencing several base-data objects.
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class MulBaseDataField : BaseDataField
    {
        public DynamicProperty RefEntityDynamicProperty { get; set; }

        // The statement creating the field's own table of references.
        public string BuildTableSQL(Kingdee.BOS.Core.Metadata.FormElement.Form form)
        {
            throw new System.NotSupportedException("stand-in: MulBaseDataField.BuildTableSQL");
        }
    }
}

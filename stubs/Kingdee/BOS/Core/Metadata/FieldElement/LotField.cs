// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.LotField: a lot (batch) field.
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class LotField : BaseDataField
    {
        public enum Enum_InputModel
        {
            UseId = 0,
            MainDataLot = 1,
            DirectInput = 2,
            InputRecord = 3
        }

        public int Editlen { get; set; }

        public string TextFieldName { get; set; }

        public string TextPropertyName { get; set; }

        public DynamicProperty TextDynamicProperty { get; set; }

        public Enum_InputModel InputModel { get; set; }

        // The property a lot is compared by: its text when lots are typed in, else its id.
        public DynamicProperty GetCompareProperty()
        {
            return this.InputModel == Enum_InputModel.UseId ? this.RefIDDynamicProperty : this.TextDynamicProperty ?? this.RefIDDynamicProperty;
        }
    }
}

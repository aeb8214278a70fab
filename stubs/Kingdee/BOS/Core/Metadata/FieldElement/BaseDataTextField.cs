// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.BaseDataTextField: a base-data field shown (or typed in) as text.
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class BaseDataTextField : BaseDataField
    {
        public enum Enum_InputModel
        {
            UseId = 0,
            MainDataBaseData = 1,
            DirectInput = 2,
            Input = 3
        }

        public Enum_InputModel InputModel { get; set; }

        public string TextFieldName { get; set; }

        public DynamicProperty TextDynamicProperty { get; set; }

        public string TextPropertyName { get; set; }

        // The property a value is compared by: its text when typed in, else its id.
        public DynamicProperty GetCompareProperty()
        {
            return this.InputModel == Enum_InputModel.UseId ? this.RefIDDynamicProperty : this.TextDynamicProperty ?? this.RefIDDynamicProperty;
        }
    }
}

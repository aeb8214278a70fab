// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.ILookUpField: a field that looks up objects of another form.
using System.Collections.Generic;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public interface ILookUpField
    {
        string Key { get; }

        string FieldName { get; }

        LookUpObject LookUpObject { get; set; }

        string LookUpObjectID { get; }

        int LookUpType { get; }

        // The data transfer type of the referred form's records.
        DTOType RefDTOType { get; set; }

        BaseDataFieldRefProperty NumberProperty { get; set; }

        BaseDataFieldRefProperty NameProperty { get; set; }

        BaseDataFieldRefPropertyCollection RefProperties { get; set; }

        List<RefPropertyElement> RefPropertyKeys { get; set; }

        DynamicObjectType RefFormDynamicObjectType { get; set; }

        List<string> GetRefPropertyKeys();

        // Lets the field change the filter of a look-up, and of a value typed in by number.
        void BeforeGetLookUpData(Base.BasedataController.Args.BeforeGetLookUpDataArgs e);

        void BeforeSetItemValueByNumber(Base.BasedataController.Args.BeforeCtrlSetItemValueByNumberArgs e);
    }
}

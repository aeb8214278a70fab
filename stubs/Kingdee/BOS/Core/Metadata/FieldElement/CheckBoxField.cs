// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.CheckBoxField: a check box field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class CheckBoxField : Field
    {
        internal override System.Type ValueType
        {
            get { return typeof(bool); }
        }
    }
}

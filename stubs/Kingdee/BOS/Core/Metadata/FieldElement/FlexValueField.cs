// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.FlexValueField: a flex value field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class FlexValueField : Field
    {
        public LookUpObject LookUpObject { get; set; }

        public string LookUpObjectID { get; set; }
    }
}

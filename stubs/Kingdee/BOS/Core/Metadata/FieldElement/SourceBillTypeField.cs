// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.SourceBillTypeField: the source bill type field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class SourceBillTypeField : Field
    {
        // The source bills the field offers.
        public System.Collections.Generic.List<ConvertElement.ConvertBillElement> ListBillItem { get; set; } = new System.Collections.Generic.List<ConvertElement.ConvertBillElement>();

        public string InvisibleFormIds { get; set; }
    }
}

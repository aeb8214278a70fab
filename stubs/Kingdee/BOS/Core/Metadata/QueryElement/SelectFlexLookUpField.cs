// Stand-in for the platform's Kingdee.BOS.Core.Metadata.QueryElement.SelectFlexLookUpField: a query column read through a flex (dimension) field's look-up.
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.Metadata.QueryElement
{
    public class SelectFlexLookUpField : SelectField
    {
        public ILookUpField LookUpField2 { get; set; }

        public string DispalyFieldName2 { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.QueryElement.SelectLookUpField: a query column read through a look-up field.
using Kingdee.BOS.Core.Metadata.FieldElement;

namespace Kingdee.BOS.Core.Metadata.QueryElement
{
    public class SelectLookUpField : SelectField
    {
        public ILookUpField LookUpField { get; set; }

        public string DispalyFieldName { get; set; }
    }
}

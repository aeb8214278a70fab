// Stand-in for the platform's Kingdee.BOS.Core.Metadata.QueryElement.SelectComplexLookUpField: a look-up column read through a second look-up.
namespace Kingdee.BOS.Core.Metadata.QueryElement
{
    public class SelectComplexLookUpField : SelectLookUpField
    {
        public string DispalyFieldName2 { get; set; }

        // The base data field that decides which form the column looks up.
        public Kingdee.BOS.Core.Metadata.FieldElement.BaseDataField ControlField { get; set; }
    }
}

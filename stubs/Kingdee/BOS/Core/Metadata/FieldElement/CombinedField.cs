// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.CombinedField: a field combined from other fields.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class CombinedField : Field
    {
        public BusinessInfo CombinedInfo { get; set; }
    }
}

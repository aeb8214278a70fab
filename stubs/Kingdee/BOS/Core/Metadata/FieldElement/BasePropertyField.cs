// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.BasePropertyField: a field showing a property of a base-data field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class BasePropertyField : Field
    {
        public Field SourceField { get; set; }

        public string SrcDisplayFieldName { get; set; }

        public int DefaultSizeGetType { get; set; }

        public string SrcBaseDataDisplayType { get; set; }
    }
}

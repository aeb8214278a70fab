// Stand-in for the platform's Kingdee.BOS.Core.Metadata.QueryElement.SelectFlexField: a query column of a flex (dimension) field.
namespace Kingdee.BOS.Core.Metadata.QueryElement
{
    public class SelectFlexField : SelectField
    {
        public bool IsDisplayProperty { get; set; }

        public string DispalyFieldName { get; set; }
    }
}

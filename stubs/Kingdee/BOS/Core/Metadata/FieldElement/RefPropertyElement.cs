// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.RefPropertyElement: a property of the referenced form that a base-data field loads with its object.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class RefPropertyElement : Element
    {
        public string PropertyName { get; set; }
    }
}

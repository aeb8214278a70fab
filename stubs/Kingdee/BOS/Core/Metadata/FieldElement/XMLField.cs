// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.XMLField: a field holding XML.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class XMLField : Field
    {
    }
}

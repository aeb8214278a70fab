// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.ProxyField: a field standing for another field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class ProxyField : Field
    {
    }
}

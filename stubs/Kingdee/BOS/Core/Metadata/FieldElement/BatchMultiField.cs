// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.BatchMultiField: a field that fills several rows at once.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class BatchMultiField : Field
    {
    }
}

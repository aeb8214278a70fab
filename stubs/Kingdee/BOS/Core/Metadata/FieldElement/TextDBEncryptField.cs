// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.TextDBEncryptField: a text field stored encrypted.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class TextDBEncryptField : TextField
    {
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.StatusElement.FieldControlItem: a field that a status locks or hides.
namespace Kingdee.BOS.Core.Metadata.StatusElement
{
    public class FieldControlItem
    {
        public string FieldKey { get; set; }
    }
}

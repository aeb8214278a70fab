// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.ItemClassField: a field whose referenced form is chosen by an item-class-type field.
namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class ItemClassField : BaseDataField
    {
        // Reads the referred records from the view of the item-class type field that controls the field.
        public void ReplaceSourTable(BusinessInfo info)
        {
            ItemClassTypeField typeField = info.GetField(this.ControlFieldKey) as ItemClassTypeField;
            if (typeField != null && this.LookUpObject != null && !string.IsNullOrEmpty(typeField.ViewName))
            {
                this.LookUpObject.TableName = typeField.ViewName;
            }
        }
    }
}

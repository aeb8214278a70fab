// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.ComboField: a field choosing one item of an enumeration.
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class ComboField : Field
    {
        public ComboField()
        {
        }

        public ComboField(string key)
        {
            this.Key = key;
        }

        public string EnumType { get; set; }

        public DynamicObject EnumObject { get; set; }

        // The caption of the enumeration item whose value is the given one.
        public string GetEnumItemName(object value)
        {
            if (this.EnumObject == null || value == null)
            {
                return null;
            }
            foreach (EnumItem enumItem in new EnumObject(this.EnumObject).Items)
            {
                if (string.Equals(enumItem.Value, value.ToString()))
                {
                    return enumItem.Caption == null ? null : enumItem.Caption.ToString();
                }
            }
            return null;
        }

        public bool IsCanEdit { get; set; }

        public int Editlen { get; set; }
    }
}

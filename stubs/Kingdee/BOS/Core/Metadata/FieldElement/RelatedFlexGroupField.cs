// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.RelatedFlexGroupField: a flex group field whose dimensions depend on a base-data field.
using Kingdee.BOS.Orm.Metadata.DataEntity;

using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class RelatedFlexGroupField : Field, IRelatedFlexGroupField
    {
        public Kingdee.BOS.Core.Enums.BOSEnums.Enu_FlexDimFormatType DimFormatType { get; set; }

        public DTOType RefDTOType { get; set; }

        public string RelatedBaseDataFlexGroupField { get; set; }

        public string RelatedBDFlexItemLinkField { get; set; }

        public string RelatedBDFlexGroupLinkField { get; set; }

        public BusinessInfo RelateFlexBusinessInfo { get; set; }

        public DynamicProperty RefIDDynamicProperty { get; set; }

        public DynamicObjectType RefFormDynamicObjectType { get; set; }

        public FlexType BDFlexType { get; set; }

        public FlexType.Format FlexDisplayFormat { get; set; }

        public Dictionary<string, DynamicObject> ItemPropertys { get; set; }

        // The id property refers to the flex value, an object of the flex-detail form that the metadata load relates to the field
        // (RelateFlexBusinessInfo, with one property a dimension); a field with no such form holds an object of its id alone.
        internal override void RegisterDynamicProperty(DynamicObjectType entityType)
        {
            this.RefIDDynamicProperty = entityType.RegisterSimpleProperty(this.PropertyName + "_Id", typeof(object), null, false, new SimplePropertyAttribute { Alias = this.FieldName });
            DynamicObjectType flexType = this.RelateFlexBusinessInfo == null ? null : this.RelateFlexBusinessInfo.GetDynamicObjectType();
            if (flexType == null)
            {
                flexType = new DynamicObjectType(this.Key);
                flexType.RegisterSimpleProperty("Id", typeof(object), null, false, new SimplePropertyAttribute(true));
            }
            this.DynamicProperty = entityType.RegisterComplexProperty(this.PropertyName, flexType);
        }

        // Adds the display value of one flex item of a flex value object to the list: a looked-up object shows its name, else its number.
        public void GetBindSinleValue(string itemKey, DynamicObject flexValue, Kingdee.BOS.JSON.JSONArray values, int rowIndex, bool withNumber)
        {
            if (flexValue == null || string.IsNullOrEmpty(itemKey) || !flexValue.DynamicObjectType.Properties.Contains(itemKey))
            {
                return;
            }
            object value = flexValue[itemKey];
            var refObject = value as DynamicObject;
            if (refObject != null)
            {
                object name = refObject.DynamicObjectType.Properties.Contains("Name") ? refObject["Name"] : null;
                object number = refObject.DynamicObjectType.Properties.Contains("Number") ? refObject["Number"] : null;
                value = withNumber || name == null ? number : name;
            }
            if (value != null)
            {
                values.Add(value.ToString());
            }
        }

        // The display text of a flex value as a view shows it; the platform's display formats are not rebuilt here.
        public string GetDisplayName(DynamicForm.IDynamicFormView view, DynamicObject flexValue, BaseDataField baseDataField, DynamicObject baseDataValue, EnumDisplayNameSpecies species, RelatedFlexGroupFieldAppearance appearance, Dictionary<string, string> cache)
        {
            throw new System.NotSupportedException("stand-in: RelatedFlexGroupField.GetDisplayName");
        }

        // The display text of the values gathered above, joined by the separator.
        public string GetDisplayName(object values, string separator)
        {
            var list = values as System.Collections.IEnumerable;
            if (list == null)
            {
                return values == null ? null : values.ToString();
            }
            var texts = new List<string>();
            foreach (object item in list)
            {
                if (item != null && !string.IsNullOrEmpty(item.ToString()))
                {
                    texts.Add(item.ToString());
                }
            }
            return string.Join(separator, texts);
        }
    }
}

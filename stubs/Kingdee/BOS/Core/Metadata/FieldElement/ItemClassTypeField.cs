// Stand-in for the platform's Kingdee.BOS.Core.Metadata.FieldElement.ItemClassTypeField: the field choosing the form an item-class field references.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class ItemClassTypeField : ComboField
    {
        public string ViewName { get; set; }

        public bool IgnoreBuildView { get; set; }

        // The ids of the forms an item-class field may reference, comma-separated.
        public string ItemClassList { get; set; }

        public List<LookUpObject> LookUpObjectList { get; set; } = new List<LookUpObject>();

        public List<LookUpObject> RefBaseDataList { get; set; } = new List<LookUpObject>();

        public List<string> GetItemClassList()
        {
            return (this.ItemClassList ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
        }

        // The statements creating the view that joins the referenced forms' tables.
        public List<string> BuildViewSQL(Dictionary<string, BusinessInfo> lookUpBusinessInfos)
        {
            throw new NotSupportedException("stand-in: ItemClassTypeField.BuildViewSQL");
        }

        // The base data fields of the referable forms, by form id.
        public Dictionary<string, BaseDataField> DicBaseData { get; set; } = new Dictionary<string, BaseDataField>();

        // The field's items: one a referable form (its id as value, its name in that locale as caption), in list order.
        public void BuildEnumItems(int lcid)
        {
            EnumObject enumObject = new EnumObject();
            int seq = 0;
            foreach (LookUpObject lookUp in this.LookUpObjectList)
            {
                string caption = lookUp.Name == null ? null : lookUp.Name[lcid];
                enumObject.Items.Add(new EnumItem
                {
                    Value = lookUp.FormId,
                    Caption = new LocaleValue(caption ?? (lookUp.Name == null ? lookUp.FormId : lookUp.Name.ToString()), lcid),
                    Seq = seq++
                });
            }
            this.EnumObject = enumObject;
        }

        public LookUpObject GetLookUpObject(string itemClassType)
        {
            return this.LookUpObjectList.FirstOrDefault(l => string.Equals(l.FormId, itemClassType, StringComparison.OrdinalIgnoreCase));
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EnumItem: an item of an enumeration (value, caption, order, invalid flag), a view over a DynamicObject of EnumItemType.
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata
{
    public class EnumItem : DynamicObjectView
    {
        public static readonly DynamicObjectType EnumItemType = new DynamicObjectType("EnumItem", null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = "T_META_FORMENUMITEM" });

        public static readonly DynamicProperty EnumIdProperty = EnumItemType.RegisterSimpleProperty("EnumId", typeof(string), null, false, new SimplePropertyAttribute(true) { Alias = "FENUMID" });

        public static readonly DynamicProperty ValueProperty = EnumItemType.RegisterSimpleProperty("Value", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FVALUE" });

        public static readonly DynamicProperty SeqProperty = EnumItemType.RegisterSimpleProperty("Seq", typeof(int), 0, false, new SimplePropertyAttribute { Alias = "FSEQ" });

        public static readonly DynamicProperty InvalidProperty = EnumItemType.RegisterSimpleProperty("Invalid", typeof(bool), false, false, new SimplePropertyAttribute { Alias = "FINVALID" });

        // Whether the item came with the system; the item table has no such column, so it is not stored.
        public static readonly DynamicProperty IsSysPreSetProperty = EnumItemType.RegisterSimpleProperty("IsSysPreSet", typeof(bool), false, false, new DbIgnoreAttribute());

        public static readonly DynamicProperty CaptionProperty = EnumItemType.RegisterSimpleProperty("Caption", typeof(LocaleValue), null, false, new SimplePropertyAttribute { Alias = "FCAPTION" });

        public EnumItem()
            : this(new DynamicObject(EnumItemType))
        {
        }

        public EnumItem(DynamicObject dataEntity)
            : base(dataEntity)
        {
        }

        public string EnumId
        {
            get { return (string)EnumIdProperty.GetValue(this.DataEntity); }
            set { EnumIdProperty.SetValue(this.DataEntity, value); }
        }

        public string Value
        {
            get { return (string)ValueProperty.GetValue(this.DataEntity); }
            set { ValueProperty.SetValue(this.DataEntity, value); }
        }

        public int Seq
        {
            get { return (int)SeqProperty.GetValue(this.DataEntity); }
            set { SeqProperty.SetValue(this.DataEntity, value); }
        }

        public bool Invalid
        {
            get { return (bool)InvalidProperty.GetValue(this.DataEntity); }
            set { InvalidProperty.SetValue(this.DataEntity, value); }
        }

        public bool IsSysPreSet
        {
            get { return (bool)IsSysPreSetProperty.GetValue(this.DataEntity); }
            set { IsSysPreSetProperty.SetValue(this.DataEntity, value); }
        }

        public LocaleValue Caption
        {
            get { return (LocaleValue)CaptionProperty.GetValue(this.DataEntity); }
            set { CaptionProperty.SetValue(this.DataEntity, value); }
        }

        public static implicit operator DynamicObject(EnumItem item)
        {
            return item == null ? null : item.DataEntity;
        }

        public static implicit operator EnumItem(DynamicObject dataEntity)
        {
            return dataEntity == null ? null : new EnumItem(dataEntity);
        }
    }
}

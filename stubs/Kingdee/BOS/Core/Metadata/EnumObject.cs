// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EnumObject: an enumeration (id, category, name and its items), a view over a DynamicObject of EnumObjectType.
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata
{
    public class EnumObject : DynamicObjectView
    {
        public static readonly DynamicObjectType EnumObjectType = new DynamicObjectType("EnumObject", null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = "T_META_FORMENUM" });

        public static readonly DynamicProperty IdProperty = EnumObjectType.RegisterSimpleProperty("Id", typeof(string), null, false, new SimplePropertyAttribute(true) { Alias = "FID" });

        public static readonly DynamicProperty CategoryProperty = EnumObjectType.RegisterSimpleProperty("Category", typeof(int), 0, false, new SimplePropertyAttribute { Alias = "FCATEGORY" });

        public static readonly DynamicProperty IsSysPresetProperty = EnumObjectType.RegisterSimpleProperty("IsSysPreset", typeof(string), "0", false, new SimplePropertyAttribute { Alias = "FISSYSPRESET" });

        public static readonly DynamicProperty NameProperty = EnumObjectType.RegisterSimpleProperty("Name", typeof(LocaleValue), null, false, new SimplePropertyAttribute { Alias = "FNAME" });

        public static readonly DynamicProperty ItemsProperty = EnumObjectType.RegisterCollectionProperty("Items", EnumItem.EnumItemType, new CollectionPropertyAttribute { Alias = "T_META_FORMENUMITEM" });

        public EnumObject()
            : this(new DynamicObject(EnumObjectType))
        {
        }

        public EnumObject(DynamicObject dataEntity)
            : base(dataEntity)
        {
        }

        public string Id
        {
            get { return (string)IdProperty.GetValue(this.DataEntity); }
            set { IdProperty.SetValue(this.DataEntity, value); }
        }

        public int Category
        {
            get { return (int)CategoryProperty.GetValue(this.DataEntity); }
            set { CategoryProperty.SetValue(this.DataEntity, value); }
        }

        // "1" for an enum the platform presets, else "0" (the FISSYSPRESET column).
        public string IsSysPreset
        {
            get { return (string)IsSysPresetProperty.GetValue(this.DataEntity); }
            set { IsSysPresetProperty.SetValue(this.DataEntity, value); }
        }

        public LocaleValue Name
        {
            get { return (LocaleValue)NameProperty.GetValue(this.DataEntity); }
            set { NameProperty.SetValue(this.DataEntity, value); }
        }

        public DynamicObjectViewCollection<EnumItem> Items
        {
            get { return new DynamicObjectViewCollection<EnumItem>((DynamicObjectCollection)ItemsProperty.GetValue(this.DataEntity), o => new EnumItem(o)); }
        }

        public static implicit operator DynamicObject(EnumObject enumObject)
        {
            return enumObject == null ? null : enumObject.DataEntity;
        }

        public static implicit operator EnumObject(DynamicObject dataEntity)
        {
            return dataEntity == null ? null : new EnumObject(dataEntity);
        }
    }
}

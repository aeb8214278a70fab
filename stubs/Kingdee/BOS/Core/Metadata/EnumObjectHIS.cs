// Stand-in for the platform's Kingdee.BOS.Core.Metadata.EnumObjectHIS: a deleted enumeration kept in the recycle tables (T_META_FORMENUMHIS and its items), a view over a DynamicObject.
using System;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Core.Metadata
{
    public class EnumObjectHIS : DynamicObjectView
    {
        public static readonly DynamicObjectType EnumObjectType = new DynamicObjectType("EnumObjectHIS", null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = "T_META_FORMENUMHIS" });

        public static readonly DynamicObjectType EnumItemType = new DynamicObjectType("EnumItemHIS", null, null, DataEntityTypeFlag.Class, new DataEntityTypeAttribute { Alias = "T_META_FORMENUMITEMHIS" });

        public static readonly DynamicProperty IdProperty = EnumObjectType.RegisterSimpleProperty("Id", typeof(string), null, false, new SimplePropertyAttribute(true) { Alias = "FID" });

        public static readonly DynamicProperty CategoryProperty = EnumObjectType.RegisterSimpleProperty("Category", typeof(int), 0, false, new SimplePropertyAttribute { Alias = "FCATEGORY" });

        public static readonly DynamicProperty NameProperty = EnumObjectType.RegisterSimpleProperty("Name", typeof(LocaleValue), null, false, new SimplePropertyAttribute { Alias = "FNAME" });

        public static readonly DynamicProperty DeleteUserProperty = EnumObjectType.RegisterSimpleProperty("DeleteUser", typeof(long), 0L, false, new SimplePropertyAttribute { Alias = "FDELETEUSER" });

        public static readonly DynamicProperty DeleteTimeProperty = EnumObjectType.RegisterSimpleProperty("DeleteTime", typeof(DateTime), DateTime.MinValue, false, new SimplePropertyAttribute { Alias = "FDELETETIME" });

        public static readonly DynamicProperty DeleteUserNameProperty = EnumObjectType.RegisterSimpleProperty("DeleteUserName", typeof(string), null, false, new DbIgnoreAttribute());

        public static readonly DynamicProperty ItemsProperty = EnumObjectType.RegisterCollectionProperty("Items", EnumItemType, new CollectionPropertyAttribute { Alias = "T_META_FORMENUMITEMHIS" });

        static EnumObjectHIS()
        {
            EnumItemType.RegisterSimpleProperty("EnumId", typeof(string), null, false, new SimplePropertyAttribute(true) { Alias = "FENUMID" });
            EnumItemType.RegisterSimpleProperty("Value", typeof(string), null, false, new SimplePropertyAttribute { Alias = "FVALUE" });
            EnumItemType.RegisterSimpleProperty("Seq", typeof(int), 0, false, new SimplePropertyAttribute { Alias = "FSEQ" });
            EnumItemType.RegisterSimpleProperty("Invalid", typeof(bool), false, false, new SimplePropertyAttribute { Alias = "FINVALID" });
            EnumItemType.RegisterSimpleProperty("Caption", typeof(LocaleValue), null, false, new SimplePropertyAttribute { Alias = "FCAPTION" });
        }

        public EnumObjectHIS(DynamicObject dataEntity)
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

        public LocaleValue Name
        {
            get { return (LocaleValue)NameProperty.GetValue(this.DataEntity); }
            set { NameProperty.SetValue(this.DataEntity, value); }
        }

        public long DeleteUser
        {
            get { return (long)DeleteUserProperty.GetValue(this.DataEntity); }
            set { DeleteUserProperty.SetValue(this.DataEntity, value); }
        }

        public DateTime DeleteTime
        {
            get { return (DateTime)DeleteTimeProperty.GetValue(this.DataEntity); }
            set { DeleteTimeProperty.SetValue(this.DataEntity, value); }
        }

        public string DeleteUserName
        {
            get { return (string)DeleteUserNameProperty.GetValue(this.DataEntity); }
            set { DeleteUserNameProperty.SetValue(this.DataEntity, value); }
        }
    }
}

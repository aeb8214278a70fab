// Stand-in for the platform's Kingdee.BOS.Core.Metadata.NetworkCtrlObject: a network control object (a row of T_BAS_NETWORKCTRLOBJECT with its language rows), saved and read by the ORM.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.NetworkCtrl;

namespace Kingdee.BOS.Core.Metadata
{
    [DataEntityType(Alias = "T_BAS_NETWORKCTRLOBJECT")]
    public class NetworkCtrlObject
    {
        [SimpleProperty(IsPrimaryKey = true, Alias = "FID")]
        public string Id { get; set; }

        [SimpleProperty(Alias = "FNUMBER")]
        public string NetCtrlNumber { get; set; }

        [SimpleProperty(Alias = "FMETAOBJECTID")]
        public string MetaObjectId { get; set; }

        [SimpleProperty(Alias = "FTYPE")]
        public NetworkCtrlType Type { get; set; }

        [SimpleProperty(Alias = "FOPERATIONID")]
        public string OperationId { get; set; }

        // The flags are stored as "1" or "0".
        [SimpleProperty(Alias = "FISDEFAULT")]
        public string IsDefaultInternal { get; set; } = "0";

        [SimpleProperty(Alias = "FSTART")]
        public string StartInternal { get; set; } = "0";

        public bool IsDefault
        {
            get { return this.IsDefaultInternal == "1"; }
            set { this.IsDefaultInternal = value ? "1" : "0"; }
        }

        public bool Start
        {
            get { return this.StartInternal == "1"; }
            set { this.StartInternal = value ? "1" : "0"; }
        }

        public LocaleValue NetCtrlName { get; set; } = new LocaleValue();

        public LocaleValue Description { get; set; } = new LocaleValue();

        public LocaleValue MetaObjectName { get; set; } = new LocaleValue();

        [CollectionProperty(CollectionItemPropertyType = typeof(NetworkCtrlObject_L))]
        public List<NetworkCtrlObject_L> LangInfos { get; set; } = new List<NetworkCtrlObject_L>();

        // Takes the values of a network control object read as a DynamicObject, property by property where it has them.
        public void SetValue(DynamicObject dataEntity)
        {
            Func<string, object> get = name => dataEntity.DynamicObjectType.Properties.Contains(name) ? dataEntity[name] : null;
            this.Id = Convert.ToString(get("Id"));
            this.NetCtrlNumber = Convert.ToString(get("Number"));
            this.MetaObjectId = Convert.ToString(get("MetaObjectId"));
            object type = get("Type");
            if (type != null)
            {
                this.Type = (NetworkCtrlType)Convert.ToInt32(type);
            }
            this.IsDefault = Convert.ToString(get("IsDefault")) == "1" || true.Equals(get("IsDefault"));
            this.Start = Convert.ToString(get("Start")) == "1" || true.Equals(get("Start"));
            this.NetCtrlName = get("Name") as LocaleValue ?? new LocaleValue();
            this.Description = get("Description") as LocaleValue ?? new LocaleValue();
        }

        public string MetaObjectID
        {
            get { return this.MetaObjectId; }
        }

        // The object as a DynamicObject of that type: the inverse of SetValue.
        public DynamicObject BuildDynamicObject(Kingdee.BOS.Orm.Metadata.DataEntity.DynamicObjectType dynamicObjectType)
        {
            DynamicObject data = new DynamicObject(dynamicObjectType);
            Action<string, object> set = (name, value) =>
            {
                Kingdee.BOS.Orm.Metadata.DataEntity.DynamicProperty property;
                if (dynamicObjectType.Properties.TryGetValue(name, out property))
                {
                    data[name] = property.PropertyType == typeof(bool) && value is string ? (object)((string)value == "1") : value;
                }
            };
            set("Id", this.Id);
            set("Number", this.NetCtrlNumber);
            set("MetaObjectId", this.MetaObjectId);
            set("Type", (int)this.Type);
            set("IsDefault", this.IsDefaultInternal);
            set("Start", this.StartInternal);
            set("Name", this.NetCtrlName);
            set("Description", this.Description);
            return data;
        }
    }
}

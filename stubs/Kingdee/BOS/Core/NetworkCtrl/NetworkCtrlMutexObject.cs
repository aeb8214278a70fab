// Stand-in for the platform's Kingdee.BOS.Core.NetworkCtrl.NetworkCtrlMutexObject: two network control objects that exclude each other (a row of T_BAS_NETWORKCTRLMUTEX).
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.NetworkCtrl
{
    [DataEntityType(Alias = "T_BAS_NETWORKCTRLMUTEX")]
    public class NetworkCtrlMutexObject
    {
        [SimpleProperty(IsPrimaryKey = true, Alias = "FID")]
        public string Id { get; set; }

        [SimpleProperty(Alias = "FNETCTRLID")]
        public string NetCtrlId { get; set; }

        [SimpleProperty(Alias = "FMUTEXOBJID")]
        public string MutexObjId { get; set; }

        // Takes the values of a mutex read as a DynamicObject (a referenced object's id by its "_Id" property).
        public void SetValue(DynamicObject dataEntity)
        {
            System.Func<string, string> get = name => System.Convert.ToString(dataEntity.DynamicObjectType.Properties.Contains(name) ? dataEntity[name]
                : dataEntity.DynamicObjectType.Properties.Contains(name + "_Id") ? dataEntity[name + "_Id"] : null);
            this.Id = get("Id");
            this.NetCtrlId = get("NetCtrlId");
            this.MutexObjId = get("MutexObjId");
        }

        public DynamicObject BuildDynamicObject(Kingdee.BOS.Orm.Metadata.DataEntity.DynamicObjectType dynamicObjectType)
        {
            DynamicObject data = new DynamicObject(dynamicObjectType);
            System.Action<string, string> set = (name, value) =>
            {
                if (dynamicObjectType.Properties.Contains(name))
                {
                    data[name] = value;
                }
                else if (dynamicObjectType.Properties.Contains(name + "_Id"))
                {
                    data[name + "_Id"] = value;
                }
            };
            set("Id", this.Id);
            set("NetCtrlId", this.NetCtrlId);
            set("MutexObjId", this.MutexObjId);
            return data;
        }
    }
}

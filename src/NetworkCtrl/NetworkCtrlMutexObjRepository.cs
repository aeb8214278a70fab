/*
 * Wraps an ORM data manager bound to the NetworkCtrlMutexObject entity type, built from an OLE DB
 * driver on the given context, and forwards reads, saves, deletes and queries to it. The
 * single-object Create always overwrites the Id with a new sequential GUID. The list Create saves
 * the items with whatever Ids they already carry.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.NetworkCtrl
{
    /// <summary>
    /// 互斥对象数据实体对应的持久化操作封装类。
    /// </summary>
    public class NetworkCtrlMutexObjRepository
    {

        /// <summary>
        /// The entity type metadata is resolved once and shared by every repository instance.
        /// </summary>
        private static readonly IDataEntityType NETWORKCTRLMUTEXOBJ = OrmUtils.GetDataEntityType(typeof(NetworkCtrlMutexObject));
        private IDataManager _dataManager;
        private Context _context;

        public NetworkCtrlMutexObjRepository(Context ctx)
        {
            IDbDriver dbDriver = new OLEDbDriver(ctx);
            _dataManager = DataManagerUtils.GetDataManager(NETWORKCTRLMUTEXOBJ, dbDriver);
            _context = ctx;
        }

        public NetworkCtrlMutexObject Read(string netCtrlMutexId)
        {
            // The `as` cast yields null when the read result is missing or of another type.
            NetworkCtrlMutexObject netCtrlObj = _dataManager.Read(netCtrlMutexId) as NetworkCtrlMutexObject;
            return netCtrlObj;
        }

        public void Update(NetworkCtrlMutexObject netCtrlMutexObj)
        {
            _dataManager.Save(netCtrlMutexObj);
        }

        public NetworkCtrlMutexObject Create(NetworkCtrlMutexObject netCtrlMutexObj)
        {
            // Any Id the caller set is replaced, so each call produces a new record key.
            netCtrlMutexObj.Id = SequentialGuid.NewGuid().ToString();
            _dataManager.Save(netCtrlMutexObj);
            return netCtrlMutexObj;
        }

        public List<NetworkCtrlMutexObject> Create(List<NetworkCtrlMutexObject> netCtrlMutexObjs)
        {
            // No Ids are assigned here. The list is saved as given and then returned.
            _dataManager.Save(netCtrlMutexObjs);
            return netCtrlMutexObjs;
        }

        public void Delete(string[] netCtrlMutexIds)
        {
            // Deletes all given primary keys in one manager call.
            _dataManager.Delete(netCtrlMutexIds);
        }

        public NetworkCtrlMutexObject[] GetNetworkCtrlMutexObjs(string filter)
        {

            IList list = _dataManager.Select(filter);
            NetworkCtrlMutexObject[] items = DataManagerUtils
                .ToArray<NetworkCtrlMutexObject>(list);
            return items;
        }

        public NetworkCtrlMutexObject[] GetNetworkCtrlMutexObjs(string filter, List<ISqlParam> sqlParams, OperateOption option = null)
        {
            // The filter and parameters are wrapped in a ReadWhere. The option is forwarded as-is.
            object[] result = this._dataManager.Read(new ReadWhere(filter, sqlParams), option);
            return DataManagerUtils.ToArray<NetworkCtrlMutexObject>(result);
        }

        public NetworkCtrlMutexObject[] GetNetworkCtrlMutexObjs(string[] ids)
        {
            // Selects by primary key values and converts the list to a typed array.
            IList list = _dataManager.Select(ids);
            NetworkCtrlMutexObject[] items = DataManagerUtils.ToArray<NetworkCtrlMutexObject>(list);
            return items;
        }

        public NetworkCtrlMutexObject GetNetworkCtrlMutexObj(string id)
        {
            IList list = _dataManager.Select(new object[] { id });
            // Returns the first match, or null when no record has that id.
            NetworkCtrlMutexObject item = DataManagerUtils.ToArray<NetworkCtrlMutexObject>(list).FirstOrDefault();
            return item;
        }
    }
}

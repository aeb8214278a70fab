/*
 * Wraps an ORM data manager bound to the NetWorkCtrlMonitorInfo entity type and exposes read,
 * save, create, delete and query calls for those records. The constructor builds an OLE DB driver
 * from the context and obtains the manager once, and every method then delegates to it. Both
 * Create forms fill blank Ids with sequential GUIDs before saving. The array form saves with bulk
 * copy turned on.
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

namespace Kingdee.BOS.App.Core.NetworkCtrl
{
    /// <summary>
    /// 网控远程节点数据实体对应的持久化操作封装类。
    /// </summary>
    public class NetWorkCtrlMInfoRepository
    {

        /// <summary>
        /// The entity type metadata is resolved once per process and shared by all instances.
        /// </summary>
        private static readonly IDataEntityType NETWORKCTRLOBJ = OrmUtils.GetDataEntityType(typeof(NetWorkCtrlMonitorInfo));
        private IDataManager _dataManager;
        private Context _context;

        public NetWorkCtrlMInfoRepository(Context ctx)
        {
            IDbDriver dbDriver = new OLEDbDriver(ctx);
            _dataManager = DataManagerUtils.GetDataManager(NETWORKCTRLOBJ, dbDriver);
            _context = ctx;
        }

        public NetWorkCtrlMonitorInfo Read(string netCtrlMonitorId)
        {
            // The `as` cast yields null when nothing is read or the result is not a
            // NetWorkCtrlMonitorInfo.
            NetWorkCtrlMonitorInfo netCtrlObj = _dataManager.Read(netCtrlMonitorId) as NetWorkCtrlMonitorInfo;
            return netCtrlObj;
        }

        public void Update(NetWorkCtrlMonitorInfo netCtrlMonitorObj)
        {
            // Update saves the object as given. Unlike Create, it assigns no Id.
            _dataManager.Save(netCtrlMonitorObj);
        }

        public void Update(NetWorkCtrlMonitorInfo[] netCtrlMonitorObjs)
        {
            _dataManager.Save(netCtrlMonitorObjs);
        }

        public void Create(NetWorkCtrlMonitorInfo netCtrlMonitorObj)
        {
            // An existing Id is kept. Only a null, empty or whitespace Id gets a new sequential
            // GUID.
            if (string.IsNullOrWhiteSpace(netCtrlMonitorObj.Id))
            {
                netCtrlMonitorObj.Id = SequentialGuid.NewGuid().ToString();
            }
            _dataManager.Save(netCtrlMonitorObj);

        }

        public void Create(NetWorkCtrlMonitorInfo[] netCtrlMonitorObjs)
        {
            foreach (var info in netCtrlMonitorObjs)
            {
                if (string.IsNullOrWhiteSpace(info.Id))
                {
                    info.Id = SequentialGuid.NewGuid().ToString();
                }
            }

            // Only the array form of Create saves through a fresh option with BulkCopy set. The
            // other save calls use the manager's default save.
            OperateOption option = OperateOption.Create();
            option.SetVariableValue("BulkCopy", true);
            _dataManager.Save(netCtrlMonitorObjs, null, option);
        }

        public void Delete(object netCtrlMonitorId)
        {

            // A null or blank id is ignored and no delete is issued.
            if (netCtrlMonitorId != null &&
                !string.IsNullOrWhiteSpace(netCtrlMonitorId.ToString()))
            {
                _dataManager.Delete(netCtrlMonitorId);
            }
        }

        public void Delete(string[] netCtrlMonitorIds)
        {
            // A null or empty array is skipped. Otherwise all keys go to the manager in one call.
            if (netCtrlMonitorIds != null &&
                netCtrlMonitorIds.Length > 0)
            {
                _dataManager.Delete(netCtrlMonitorIds);
            }
        }

        public NetWorkCtrlMonitorInfo[] GetNetworkCtrlMInfos(string filter)
        {
            // The filter text is passed straight to Select, and the list is converted to a typed
            // array.
            IList list = _dataManager.Select(filter);
            NetWorkCtrlMonitorInfo[] items = DataManagerUtils.ToArray<NetWorkCtrlMonitorInfo>(list);
            return items;
        }

        public NetWorkCtrlMonitorInfo[] GetNetworkCtrlMInfos(string filter, List<ISqlParam> sqlParams, OperateOption option = null)
        {
            // The filter and its parameters are wrapped in a ReadWhere. The option is forwarded
            // unchanged and may be null.
            object[] result = this._dataManager.Read(new ReadWhere(filter, sqlParams), option);
            return DataManagerUtils.ToArray<NetWorkCtrlMonitorInfo>(result);
        }

        /// <summary>
        /// Selects by primary key values rather than by a filter.
        /// </summary>
        public NetWorkCtrlMonitorInfo[] GetNetworkCtrlMInfos(string[] pkIds)
        {
            IList list = _dataManager.Select(pkIds);
            NetWorkCtrlMonitorInfo[] items = DataManagerUtils.ToArray<NetWorkCtrlMonitorInfo>(list);
            return items;
        }
    }
}

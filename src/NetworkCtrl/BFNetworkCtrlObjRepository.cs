/*
 * Persists network-control records through an ORM data manager that is bound to the
 * BFNetworkCtrlObject entity type and to a database driver built from the context. Reads and
 * deletes go by record id, and queries go by filter text or by an id array. Both create paths give
 * each record that has no id a sequential GUID before saving, and the array path saves in a single
 * call.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System.Collections;

namespace Kingdee.BOS.App.Core.NetworkCtrl
{
    internal class BFNetworkCtrlObjRepository
    {
        public BFNetworkCtrlObjRepository(Context ctx)
        {
            IDbDriver driver = new OLEDbDriver(ctx);
            _dataManager = DataManagerUtils.GetDataManager(NETWORKCTRLOBJ, driver);
            _context = ctx;
        }
        public BFNetworkCtrlObject Read(string netCtrlId)
        {
            // The "as" cast yields null whenever the manager returns nothing or returns another
            // type.
            BFNetworkCtrlObject entity = _dataManager.Read(netCtrlId) as BFNetworkCtrlObject;
            return entity;
        }
        public BFNetworkCtrlObject Create(BFNetworkCtrlObject netCtrlObj)
        {
            if (string.IsNullOrWhiteSpace(netCtrlObj.Id))
            {
                // An id the caller has already set is kept, and the record is saved under it.
                netCtrlObj.Id = SequentialGuid.NewGuid().ToString();
            }
            _dataManager.Save(netCtrlObj);
            return netCtrlObj;
        }

        public void Create(BFNetworkCtrlObject[] netCtrlObjs)
        {
            foreach (BFNetworkCtrlObject item in netCtrlObjs)
            {
                if (string.IsNullOrWhiteSpace(item.Id))
                {
                    item.Id = SequentialGuid.NewGuid().ToString();
                }
            }
            OperateOption option = OperateOption.Create();
            // The BulkCopy variable is set on the save option, which applies to the whole array in
            // this one Save call.
            option.SetVariableValue("BulkCopy", true);
            _dataManager.Save(netCtrlObjs, null, option);
        }

        public void Delete(string[] netCtrlIds)
        {
            _dataManager.Delete(netCtrlIds);
        }

        public BFNetworkCtrlObject[] GetNetworkCtrlObjs(string filter)
        {
            IList list = _dataManager.Select(filter);
            return DataManagerUtils.ToArray<BFNetworkCtrlObject>(list);
        }

        public BFNetworkCtrlObject[] GetNetworkCtrlObjs(object[] ids)
        {
            IList list = _dataManager.Select(ids);
            return DataManagerUtils.ToArray<BFNetworkCtrlObject>(list);
        }
        /// <summary>
        /// The entity type is resolved once per process and shared by every repository instance.
        /// </summary>
        private static readonly IDataEntityType NETWORKCTRLOBJ = OrmUtils.GetDataEntityType(typeof(BFNetworkCtrlObject));
        private IDataManager _dataManager;
        private Context _context;
    }
}

/*
 * Wraps an ORM data manager bound to the NetworkCtrlObject entity type, whose records carry
 * language rows of type NetworkCtrlObject_L in LangInfos. The constructor builds the manager from
 * an OLE DB driver on the context, and the methods delegate to it. Update gives a new PKId only to
 * language rows that lack one. Create fills a blank object Id and gives every language row a new
 * PKId before the single save.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata;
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
    /// 网控对象数据实体对应的持久化操作封装类。
    /// </summary>
    public class NetworkCtrlObjRepository
    {

        /// <summary>
        /// The entity type metadata is resolved once and shared by all instances.
        /// </summary>
        private static readonly IDataEntityType NETWORKCTRLOBJ = OrmUtils.GetDataEntityType(typeof(NetworkCtrlObject));
        private IDataManager _dataManager;
        private Context _context;

        public NetworkCtrlObjRepository(Context ctx)
        {
            IDbDriver dbDriver = new OLEDbDriver(ctx);
            _dataManager = DataManagerUtils.GetDataManager(NETWORKCTRLOBJ, dbDriver);
            _context = ctx;
        }

        public NetworkCtrlObject Read(string netCtrlId)
        {
            NetworkCtrlObject netCtrlObj = _dataManager.Read(netCtrlId) as NetworkCtrlObject;
            return netCtrlObj;
        }

        public void Update(NetworkCtrlObject netCtrlObj)
        {
            
                // Language rows without a PKId get a sequential GUID before the save. Rows that
                // already have one keep it.
                foreach (NetworkCtrlObject_L ctrlObj in netCtrlObj.LangInfos)
                {
                    if (string.IsNullOrWhiteSpace(ctrlObj.PKId))
                    {
                        ctrlObj.PKId = SequentialGuid.NewGuid().ToString();
                    }
                }
         
            _dataManager.Save(netCtrlObj);
        }

        public NetworkCtrlObject Create(NetworkCtrlObject netCtrlObj)
        {
            if (string.IsNullOrWhiteSpace(netCtrlObj.Id))
            {
                // A caller-supplied Id is kept. Only a null, empty or whitespace Id is replaced.
                netCtrlObj.Id = SequentialGuid.NewGuid().ToString();
            }
            foreach (NetworkCtrlObject_L ctrlObj in netCtrlObj.LangInfos)
            {
                // Every language row gets a fresh PKId, including rows that already had one.
                ctrlObj.PKId = SequentialGuid.NewGuid().ToString();
            }

            _dataManager.Save(netCtrlObj);
            return netCtrlObj;
        }

        public void Delete(string[] netCtrlIds)
        {
            // All given keys are deleted in one manager call.
            _dataManager.Delete(netCtrlIds);
        }

        public NetworkCtrlObject[] GetNetworkCtrlObjs(string filter)
        {

            IList list = _dataManager.Select(filter); 
            NetworkCtrlObject[] items = DataManagerUtils.ToArray<NetworkCtrlObject>
                (list);
            return items;
        }

        public NetworkCtrlObject[] GetNetworkCtrlObjs(string filter, List<ISqlParam> sqlParams, OperateOption option = null)
        {
            // The filter and parameters are wrapped in a ReadWhere, and the optional option is
            // forwarded.
            object[] result = this._dataManager.Read(new ReadWhere(filter, sqlParams), option);
            return DataManagerUtils.ToArray<NetworkCtrlObject>(result);
        }

        public NetworkCtrlObject[] GetNetworkCtrlObjs(object[] ids)
        {

            // Keys are typed as object here, so non-string key values can be passed.
            IList list = _dataManager.Select(ids);
            NetworkCtrlObject[] items = DataManagerUtils.ToArray<NetworkCtrlObject>(list);
            return items;
        }

        public NetworkCtrlObject GetNetworkCtrlObj(string id)
        {

            IList list = _dataManager.Select(new object[] { id });
            // Returns the first selected element, or null for a null or empty result. The direct
            // cast throws InvalidCastException if that element is not a NetworkCtrlObject.
            if (list != null && list.Count > 0)
            {
                NetworkCtrlObject items = (NetworkCtrlObject)list[0];
                return items;
            }
            return null;
        }
    }
}

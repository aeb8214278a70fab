/*
 * Builds and applies preset network-control data for a form. Generate loads the form's entity-type
 * network-control objects and the mutex rows that point at them. It then packages them either as
 * per-locale name and description rows (multi-language pass) or as full object and mutex records.
 * ExecuteUpdate takes such a package back. For locale data it inserts a `_L` row only where none
 * exists for that id and locale. For the main data it deletes the affected mutex and object rows,
 * then saves the rebuilt objects through the ORM. Form metadata for the object and mutex forms is
 * cached in a static dictionary shared by all instances.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using Kingdee.BOS;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Core.Metadata.PreInsertData.NetWorkCtrl;
using Kingdee.BOS.App.Data;
using NetworkCtrlType = Kingdee.BOS.Core.NetworkCtrl.NetworkCtrlType;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Drivers;
using Kingdee.BOS.Util;
namespace Kingdee.BOS.App.Core.PreInsertData
{

    public class NetworkCtrlPIDService : AbstractInsertDataService
    {

        /// <summary>
        /// 生成预置数据
        /// </summary>
        /// <param name="ctx">上下文</param>
		/// <param name="metaData">元数据对象</param>
        /// <param name="iLocaleId">本地区版本代码</param>
        public override IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId)
        {
            // A blank form id ends generation with null, so such forms contribute no
            // network-control data.
            Form form = metaData.BusinessInfo.GetForm();
            //自定义的业务或基础资料对象不能生成网控数据
            if (string.IsNullOrWhiteSpace(form.Id))
            {
                return null;
            }
            List<DynamicObject> netObjList = null;
            List<DynamicObject> mutexObjList = null;
            // Both lists come back non-null from GetNetCtrlInfo; the mutex list is already
            // de-duplicated on its NetCtrlID/MutexObjID pair.
            GetNetCtrlInfo(ctx, form.Id, out netObjList, out mutexObjList);
            if (netObjList != null && netObjList.Count > 0)
            {
                // In the multi-language branch only ids, names and descriptions for this locale
                // are emitted; mutex rows are gathered but not packaged here.
                if (IsGenerateMultiLanguageObject(iLocaleId))
                {
                    NetWorkCtrlInfo_L netWorkCtrlInfo_L = new NetWorkCtrlInfo_L();
                    NetworkCtrlObject_L netWorkCtrlObject_L = null;
                    string sql = string.Empty;
                    foreach (DynamicObject netCtrlObj in netObjList)
                    {
                        netWorkCtrlObject_L = new NetworkCtrlObject_L();
                        netWorkCtrlObject_L.LocaleId = iLocaleId;
                        netWorkCtrlObject_L.Id = netCtrlObj["Id"].ToString();
                        // Indexing a LocaleValue by the locale id picks the text stored for that
                        // locale.
                        netWorkCtrlObject_L.NetCtrlName = ((Kingdee.BOS.LocaleValue)netCtrlObj["Name"])[iLocaleId];
                        netWorkCtrlObject_L.Description = ((Kingdee.BOS.LocaleValue)netCtrlObj["Description"])[iLocaleId];
                        sql = string.Empty;
                        // PkId is set only when a `_L` row for this id and locale already exists
                        // in this database; otherwise it stays as constructed, and ExecuteUpdate
                        // skips items whose PkId is blank.
                        if (!string.IsNullOrWhiteSpace(netWorkCtrlObject_L.Id))
                        { 
                            sql = string.Format("SELECT FPKID FROM {0}_L WHERE FLOCALEID={1} AND FID=@FID", "T_BAS_NETWORKCTRLOBJECT", iLocaleId);
                            List<SqlParam> pars = new List<SqlParam>();
                            pars.Add(new SqlParam("@FID", System.Data.DbType.AnsiString, netCtrlObj["Id"].ToString()));
                            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, pars))
                            {
                                if (reader.Read())
                                {
                                    // Only the first matching row is read; further rows for the
                                    // same id and locale are ignored.
                                    netWorkCtrlObject_L.PkId = reader.GetString(0);
                                }
                                reader.Close();
                            };
                        }
                        netWorkCtrlInfo_L.AddNetCtrlObjL(netWorkCtrlObject_L);
                    }
                    // All objects for the form travel as one NetWorkCtrlInfo_L, wrapped by the
                    // base class into the returned sequence.
                    return CreateListPreDataStruct(netWorkCtrlInfo_L);
                }
                else
                {
                    NetWorkCtrlInfo netWorkCtrlInfo = new NetWorkCtrlInfo();
                    foreach (DynamicObject netCtrlObj in netObjList)
                    {
                        NetworkCtrlObject networkCtrlObj = new NetworkCtrlObject();
                        // Each loaded row is turned into a NetworkCtrlObject through SetValue
                        // before being added to the package.
                        networkCtrlObj.SetValue(netCtrlObj);
                        netWorkCtrlInfo.NetworkCtrlObjs.Add(networkCtrlObj);
                    }
                    // Mutex rows are attached only in this non-multi-language branch, alongside
                    // the full object records.
                    if (mutexObjList != null && mutexObjList.Count > 0)
                    {
                        foreach (var item in mutexObjList)
                        {
                            NetworkCtrlMutexObject networkCtrlMutexObject = new NetworkCtrlMutexObject();
                            networkCtrlMutexObject.SetValue(item);
                            netWorkCtrlInfo.NetworkCtrlMutexObjs.Add(networkCtrlMutexObject);
                        }
                    }   
                    return CreateListPreDataStruct(netWorkCtrlInfo);
                }
            }
            // Reached when the form has no entity-type network-control objects, so nothing is
            // generated.
            return null;
        }
        /// <summary>
        /// Static, so entries are shared across instances and threads and are never removed; a
        /// changed metadata version yields a new key and a fresh load.
        /// </summary>
        private static ConcurrentDictionary<string, FormMetadata> dctFormMetadata = new ConcurrentDictionary<string, FormMetadata>();

        private FormMetadata GetFormMetadata(Context ctx, string strFormId)
        {
            MetaDataService metaDataService = new MetaDataService();    
           
            // The key is a plain concatenation with no separator, e.g. DBId "db1", form
            // "BOS_NetworkCtrlObject", version "v2" gives "db1BOS_NetworkCtrlObjectv2".
            string strKey = ctx.DBId + strFormId + metaDataService.GetFormMetaDataVerion(ctx, strFormId);
            // On a miss the metadata is loaded and stored; two threads missing together may both
            // load, and the later write wins.
            if (!dctFormMetadata.TryGetValue(strKey, out  FormMetadata oCreditBusinessInfo))
            {
                oCreditBusinessInfo = (FormMetadata)metaDataService.Load(ctx, strFormId,true);
                dctFormMetadata[strKey] = oCreditBusinessInfo;
            }
            return oCreditBusinessInfo;
        }
        /// <summary>
        /// 执行加载
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="data">要更新的基础资料数据</param>
        public override List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData data, bool bAddNotExistsData)
        {
            // Null data returns the shared _results list untouched, with no database work.
            if (data == null)
            {
                return _results;
            }
            // Both types are resolved up front so items can be rebuilt as dynamic objects in the
            // non-multi-language branch.
            DynamicObjectType networkCtrlObjectType = GetFormMetadata(ctx, "BOS_NetworkCtrlObject").BusinessInfo.GetDynamicObjectType();
            DynamicObjectType networkCtrlMutexObjectType = GetFormMetadata(ctx, "BOS_NetworkCtrlMutex").BusinessInfo.GetDynamicObjectType();
            if (IsMultiLanguageObject(data))//执行多语言部分
            {
                #region 执行多语言数据
                NetWorkCtrlInfo_L netWorkCtrlInfo_L = data as NetWorkCtrlInfo_L;
                List<SqlObject> sqlObjects = new List<SqlObject>();
                // Placeholders: {0} table prefix, {1} locale, {2} FID, {3} FPKID, {4} name, {5}
                // description. Values are spliced into the text, so single quotes are doubled; the
                // insert runs only when no row exists for that FID and locale.
                const string strSqlInsert = @"IF NOT EXISTS(SELECT 1 FROM {0}_L WHERE FLOCALEID={1} AND FID='{2}')
                                    INSERT INTO {0}_L(FPKID,FID,FLOCALEID,FNAME,FDESCRIPTION)
                                    VALUES('{3}','{2}',{1},N'{4}',N'{5}')";
                foreach (NetworkCtrlObject_L item in netWorkCtrlInfo_L.Items)
                {
                    // Items without a PkId are skipped, so only objects that had a `_L` row when
                    // generated produce a statement.
                    if (!string.IsNullOrWhiteSpace(item.PkId))
                    {
                        sqlObjects.Add(new SqlObject(string.Format(strSqlInsert, "T_BAS_NETWORKCTRLOBJECT", 
                            item.LocaleId , item.Id == null ? null : item.Id.Replace("'", "''") , item.PkId.Replace("'", "''") ,
                            string.IsNullOrWhiteSpace(item.NetCtrlName) ? " " : item.NetCtrlName.Replace("'", "''"), 
                            string.IsNullOrWhiteSpace(item.Description) ? " " : item.Description.Replace("'", "''")), new List<SqlParam>()));
                    }
                }
                if (sqlObjects.Count > 0)
                {
                    // All locale inserts run as one batch, and only when at least one statement
                    // was built.
                    DBUtils.ExecuteBatch(ctx, sqlObjects);
                }
                return _results;
                #endregion
            }
            else//执行非多语言部分
            {
                #region  执行非多语言部分
                NetWorkCtrlInfo networkCtrl = data as NetWorkCtrlInfo;
                if (networkCtrl != null && networkCtrl.NetworkCtrlObjs != null && networkCtrl.NetworkCtrlObjs.Count > 0)
                {
                    // The first object's MetaObjectID is taken as the form id for the whole
                    // package and drives the form-wide delete below.
                    string id = networkCtrl.NetworkCtrlObjs[0].MetaObjectID;
                    List<string> delNetCtrlids = new List<string>();
                    List<DynamicObject> networkCtrlObjs = new List<DynamicObject>();
                    List<string> delMutexids = new List<string>();
                    List<DynamicObject> networkCtrlMutexObjs = new List<DynamicObject>();
                    foreach (var item in networkCtrl.NetworkCtrlObjs)
                    {
                        // Object ids are collected for the delete that precedes the save, and each
                        // item is rebuilt against the object form's type.
                        delNetCtrlids.Add(item.Id);
                        networkCtrlObjs.Add(item.BuildDynamicObject(networkCtrlObjectType));
                    }
                    if (networkCtrl.NetworkCtrlMutexObjs != null && networkCtrl.NetworkCtrlMutexObjs.Count > 0)
                    {
                        foreach (var item in networkCtrl.NetworkCtrlMutexObjs)
                        {
                            networkCtrlMutexObjs.Add(item.BuildDynamicObject(networkCtrlMutexObjectType));
                            delMutexids.Add(item.Id);
                        }
                    }
                    
                    // Mutex rows whose FID matches an incoming mutex id are removed so the later
                    // save inserts them anew. The fragment from GetSqlWithCardinality serves as a
                    // subquery exposing b.FID over the distinct ids in the array parameter.
                    if (delMutexids!=null && delMutexids.Count>0)
                    {
                        string valuesSqlClosure = StringUtils.GetSqlWithCardinality(delMutexids.Distinct().Count(), "@FID", 3, false);
                        DBUtils.Execute(ctx, string.Format(@"DELETE FROM T_BAS_NETWORKCTRLMUTEX
                        WHERE exists(" + valuesSqlClosure + "  where b.FID=T_BAS_NETWORKCTRLMUTEX.FID)"), new SqlParam("@FID", KDDbType.AnsiStringArray, delMutexids.Distinct().ToArray()));        
                    }
                    // Mutex rows that reference this form's entity-type objects are deleted first,
                    // because their subquery reads T_BAS_NETWORKCTRLOBJECT; deleting the objects
                    // first would leave those mutex rows unmatched. Both statements run in one
                    // batch in that order.
                    if (!string.IsNullOrWhiteSpace(id))
                    {
                        List<SqlObject> sqlObjects = new List<SqlObject>();
                        string strSql = string.Format(@"delete from   T_BAS_NETWORKCTRLMUTEX  WHERE  FNETCTRLID in
                                   ( select  fid  from T_BAS_NETWORKCTRLOBJECT WHERE FMETAOBJECTID=@FMETAOBJECTID and FTYPE={0})", (int)NetworkCtrlType.Entity);
                        string strSql1 = string.Format(@"delete from  T_BAS_NETWORKCTRLOBJECT WHERE  FMETAOBJECTID=@FMETAOBJECTID and FTYPE={0}", (int)NetworkCtrlType.Entity);
                        sqlObjects.Add(new SqlObject(strSql, new List<SqlParam>() { new SqlParam("@FMETAOBJECTID", System.Data.DbType.AnsiString, id) }));
                        sqlObjects.Add(new SqlObject(strSql1, new List<SqlParam>() { new SqlParam("@FMETAOBJECTID", System.Data.DbType.AnsiString, id) }));

                        DBUtils.ExecuteBatch(ctx, sqlObjects);

                     
                    }
                    // Rows with the incoming ids are removed before the save below, so it inserts
                    // rather than colliding with stale rows under the same keys.
                    if (delNetCtrlids!=null && delNetCtrlids.Count>0)
                    {
                        string valuesSqlClosure = StringUtils.GetSqlWithCardinality(delNetCtrlids.Distinct().Count(), "@FID", 3, false);
                        DBUtils.Execute(ctx, string.Format(@"DELETE FROM T_BAS_NETWORKCTRLOBJECT
                        WHERE exists(" + valuesSqlClosure + "  where b.FID=T_BAS_NETWORKCTRLOBJECT.FID)"), new SqlParam("@FID", KDDbType.AnsiStringArray, delNetCtrlids.Distinct().ToArray()));
                    }

                    // The data manager is obtained from the first object's type with an
                    // OLEDbDriver on this context and saves all objects in one call.
                    if (networkCtrlObjs.Count > 0)
                    {
                        Kingdee.BOS.Orm.Metadata.DataEntity.DynamicObjectType dyType = networkCtrlObjs[0].DynamicObjectType;
                        Kingdee.BOS.Orm.IDataManager IdataManager = Kingdee.BOS.Orm.DataManagerUtils.GetDataManager(dyType, new OLEDbDriver(ctx));
                        IdataManager.Save(networkCtrlObjs.ToArray(), null);
                    }
                    // Mutex records are saved after the objects they refer to.
                    if (networkCtrlMutexObjs.Count > 0)
                    {
                        Kingdee.BOS.Orm.Metadata.DataEntity.DynamicObjectType dyType = networkCtrlMutexObjs[0].DynamicObjectType;
                        Kingdee.BOS.Orm.IDataManager IdataManager = Kingdee.BOS.Orm.DataManagerUtils.GetDataManager(dyType, new OLEDbDriver(ctx));
                        IdataManager.Save(networkCtrlMutexObjs.ToArray(), null);
                    }
                }
                #endregion
            }
            return _results;
        }

        /// <summary>
        /// Loads the entity-type objects for formId, then each object's mutex rows. A mutex row is
        /// kept only the first time its NetCtrlID + MutexObjID string is seen; e.g. two rows both
        /// with "N1" and "M1" yield one entry.
        /// </summary>
        public void GetNetCtrlInfo(Context ctx, string formId, out List<DynamicObject> netObjects, out List<DynamicObject> mutexs)
        {
            // Both outs are assigned up front so callers get non-null lists even when no objects
            // are found; netObjects is replaced by the load just after.
            netObjects = new List<DynamicObject>();
            mutexs = new List<DynamicObject>();
            HashSet<string> hashMut = new HashSet<string>();
            netObjects = GetNetworkCtrlObjs(ctx, NetworkCtrlType.Entity, formId);
            if (netObjects != null && netObjects.Count > 0)
            {
                if (netObjects != null && netObjects.Count > 0)
                {
                    foreach (DynamicObject d1 in netObjects)
                    {
                        List<DynamicObject> muts = GetNetworkCtrlMutexObjects(ctx, d1["Id"].ToString());
                        if (muts != null && muts.Count > 0)
                        {
                            foreach (DynamicObject mu in muts)
                            {
                                if (!hashMut.Contains(mu["NetCtrlID"].ToString() + mu["MutexObjID"].ToString()))
                                {
                                    hashMut.Add(mu["NetCtrlID"].ToString() + mu["MutexObjID"].ToString());
                                    mutexs.Add(mu);
                                }
                            }
                        }
                    }
                }
            }
        }

        //获取所有属性或实体下的控件列表
        private List<string> GetAllNetCtrlObj(Context ctx, string metaObjID)
        {
            // Returns the ids of the entity-type objects for metaObjID, or null only if the load
            // result is null.
            List<DynamicObject> netCtrls = GetNetworkCtrlObjs(ctx, NetworkCtrlType.Entity, metaObjID);
            if (netCtrls != null)
            {
                IEnumerable<string> ienumNetCtrlids=netCtrls.Select(p=>p["Id"].ToString());
                return ienumNetCtrlids.ToList();
            }
            return null ;
        }

        //根据控件列表获取所有互斥控件列表
        private List<string> GetAllNetCtrlMutexObj(Context ctx,List<string> netCtrlids)
        {
            // Null or empty input returns null; otherwise the list holds every mutex id found,
            // possibly empty, with no de-duplication.
            if (netCtrlids!=null && netCtrlids.Count>0)
            {
                List<string> mutIds = new List<string>();
                foreach (string item in netCtrlids)
                { 
                   List<DynamicObject> netCtrlMuts= GetNetworkCtrlMutexObjects(ctx, item);
                   if (netCtrlMuts != null)
                   {
                       IEnumerable<string> ienumMutids = netCtrlMuts.Select(p => p["Id"].ToString());
                       mutIds.AddRange(ienumMutids);
                   }   
                }
                return mutIds;
            }
            return null;
        }

        public List<DynamicObject> GetNetworkCtrlObjs(Context ctx, NetworkCtrlType type, string metaObjID)
        {
            BusinessDataReader reader = new BusinessDataReader(ctx);
            // The OQL filter text embeds the type as its integer value and metaObjID inside
            // quotes, and is applied to the head entity of BOS_NetworkCtrlObject.
            Kingdee.BOS.Core.Metadata.OQLFilter filter = Kingdee.BOS.Core.Metadata.OQLFilter.CreateHeadEntityFilter(string.Format("ftype={0} and fmetaobjectid='{1}'", (int)type, metaObjID));
            DynamicObject[] networkCtrlObjs = reader.Load("BOS_NetworkCtrlObject", null, filter);
            return networkCtrlObjs.ToList();
        }

        public List<DynamicObject> GetNetworkCtrlMutexObjects(Context ctx, string netCtrlID)
        {
            BusinessDataReader reader = new BusinessDataReader(ctx);
            // Loads every BOS_NetworkCtrlMutex row whose fnetCtrlID equals the given id, through
            // the same head-entity filter approach.
            Kingdee.BOS.Core.Metadata.OQLFilter filter = Kingdee.BOS.Core.Metadata.OQLFilter.CreateHeadEntityFilter(string.Format("fnetCtrlID='{0}'",netCtrlID));
            DynamicObject[] objs = reader.Load("BOS_NetworkCtrlMutex", null, filter);
            return objs.ToList();
        }
    }
}

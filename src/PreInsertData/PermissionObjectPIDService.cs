/*
 * Writes preset permission-object data to the database and merges preset permission items into
 * permission objects already stored. Generate produces nothing, and ExecuteUpdate does the
 * writing. For a full import it either rewrites a localized name row or replaces the whole
 * permission object with its entries. Unless an earlier branch has returned, it then appends any
 * preset permission items the stored object lacks. AfterGatherPreData copies each completed
 * permission item into gather lists, kept separately for base and localized data, and form
 * metadata for loading is cached statically by database, form id and metadata version.
 */
using System;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm.Operation;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.PreInsertData;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Transactions;

namespace Kingdee.BOS.App.Core.PreInsertData
{
    /// <summary>
    /// 权限项目(PermissionObject)预加载数据
    /// </summary>
    public class PermissionObjectPIDService : AbstractInsertDataService
    {
        /// <summary>
        /// Gather lists for permission items taken from PermissionObject data, filled through
        /// GetGatherPreData. The _L dictionary holds the items from PermissionObject_L.
        /// </summary>
        private Dictionary<string, List<IPreInsertData>> gatherPermissionItemPreDatas;
        private Dictionary<string, List<IPreInsertData>> gatherPermissionItem_LPreDatas;
        /// <summary>
        /// 构造函数
        /// </summary>
        public PermissionObjectPIDService()
        {
            // Each service instance starts with its own empty gather dictionaries.
            this.gatherPermissionItemPreDatas = new Dictionary<string, List<IPreInsertData>>();
            this.gatherPermissionItem_LPreDatas = new Dictionary<string, List<IPreInsertData>>();
        }

        /// <summary>
        /// 生成业务对象(IDataEntityObject)的预加载数据对象(IPreInsert)
        /// </summary>
        /// <param name="iLocaleId">语言</param>
        public override IEnumerable<IPreInsertData> Generate(Context ctx, FormMetadata metaData, int iLocaleId)
        {
            return null;
        }

        /// <summary>
        /// 获取权限项目下关联的权限条目PrehelperId列表
        /// </summary>
        /// <param name="dynamics">权限条目数据</param>
        private List<string> GetPermissionItemIds(DynamicObject[] dynamics,Form form)
        {
            // Only the entry collection of the first loaded object is read. When nothing was
            // loaded, an empty list is returned.
            List<string> ids = new List<string>();
            if (!ListUtils.IsEmpty(dynamics))
            {
                DynamicObjectCollection datas = dynamics[0]["FEntityPermission"] as DynamicObjectCollection;
                foreach (DynamicObject data in datas)
                {
                    ids.Add(data["FPermissionItemId_Id"].ToString());
                }
            }
            return ids;
        }

        /// <summary>
        /// 获取权限条目数据
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="infos">选择列</param>
        /// <param name="pkValues">主键</param>
        private DynamicObject[] GetPermissionItemData(Context ctx, List<SelectorItemInfo> infos, string[] pkValues)
        {
            // Builds an IN list of quoted keys, doubling single quotes and turning null keys into
            // empty strings. For example, the keys A and O'B give FItemID IN('A','O''B').
            OQLFilter filter = OQLFilter.CreateHeadEntityFilter(string.Format("FItemID IN('{0}')", string.Join("','", pkValues.Select(v => (v ?? string.Empty).Replace("'", "''")))));
            DynamicObject[] objs = LoadDynamicObjectData(ctx, FormIdConst.SEC_PermissionItem, infos, filter);
            return objs;
        }

        /// <summary>
        /// 获取权限条目数据
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="pkValues">主键</param>
        private DynamicObject[] GetPermissionItemData(Context ctx, string[] pkValues)
        {
            List<SelectorItemInfo> infos = new List<SelectorItemInfo>();
            // Only the key column is selected.
            infos.Add(new SelectorItemInfo("FItemID"));
            return GetPermissionItemData(ctx, infos, pkValues);
        }

        /// <summary>
        /// 获取权限项目数据
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="pkValue">主键</param>
        private DynamicObject[] GetPermissionObjectData(Context ctx, string pkValue)
        {
            // The single key is quoted the same way as in the IN list above, with quotes doubled
            // and null treated as empty.
            OQLFilter filter = OQLFilter.CreateHeadEntityFilter(string.Format("FItemID ='{0}'", (pkValue ?? string.Empty).Replace("'", "''")));
            // No selector list is passed here, and ExecuteUpdate reads the FEntityPermission entry
            // collection from this result.
            DynamicObject[] objs = LoadDynamicObjectData(ctx, FormIdConst.SEC_PermissionObject, null, filter);
            return objs;
        }

        /// <summary>
        /// 执行预加载项目更新前的操作
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="bAddNotExistsData">是否添加升级中新增的预置数据(方案出厂数据全量导入：所有预置数据都需要导入,即新增预置数据为True;</param>
        /// <remarks>方案出厂四个阶段之一：2、全量导入执行正式库预加载数据更新，传入True；4、开小版本增量导入全行业执行正式库预加载数据更新，传入False。</remarks>
        protected override void BeforeExecuteUpdate(Context ctx, bool bAddNotExistsData)
        {
        }

        /// <summary>
        /// 执行预加载项目更新
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="pObject">预加载数据</param>
        /// <param name="bAddNotExistsData">是否添加升级中新增的预置数据(方案出厂数据全量导入：所有预置数据都需要导入,即新增预置数据为True;</param>
        /// <remarks>方案出厂四个阶段之一：2、全量导入执行正式库预加载数据更新，传入True；4、开小版本增量导入全行业执行正式库预加载数据更新，传入False。</remarks>
        public override List<ExecuteResult> ExecuteUpdate(Context ctx, IPreInsertData pObject, bool bAddNotExistsData)
        {
            if (pObject == null)
            {
                // Null data returns the shared results list unchanged.
                return this._results;
            }
           
            SaveService service = new SaveService();
            PermissionObject paramObject;
            // Full-import path: stored data is replaced here before the merge step below.
            if (bAddNotExistsData)
            {
                // Localized names are written directly with SQL, and the method then returns
                // without running the merge step.
                if (IsMultiLanguageObject(pObject))
                {
                    List<SqlObject> lstSqlObjects = new List<SqlObject>();
                    PermissionObject_L paramObject_L = pObject as PermissionObject_L;
                    // {0} receives the base table name, so both statements target
                    // T_SEC_PermissionObject_L.
                    string sqlDelete = "DELETE FROM {0}_L WHERE FLOCALEID=@FLOCALEID AND FITEMID=@FITEMID";
                    string sqlInsert = "INSERT INTO {0}_L(FLOCALEID,FITEMID,FPKID,FNAME)VALUES(@FLOCALEID,@FITEMID,@FPKID,@FNAME)";
                    // Rows are added only when both PkId and Name are non-empty. Otherwise the
                    // batch is empty but still runs inside the transaction.
                    if (!paramObject_L.PkId.IsEmpty() && !paramObject_L.Name.IsEmpty())
                    {
                        // Deleting the same locale and item before inserting means a rerun
                        // replaces the name row instead of adding a second one.
                        lstSqlObjects.Add(new SqlObject(string.Format(sqlDelete, "T_SEC_PermissionObject")
                            , new List<SqlParam>()
                            {
                                new SqlParam("@FLOCALEID", System.Data.DbType.Int32, paramObject_L.LocaleId),
                                new SqlParam("@FITEMID", System.Data.DbType.AnsiString, paramObject_L.Id)
                            }
                        ));

                        lstSqlObjects.Add(new SqlObject(string.Format(sqlInsert, "T_SEC_PermissionObject")
                            , new List<SqlParam>()
                            {
                                new SqlParam("@FLOCALEID", System.Data.DbType.Int32, paramObject_L.LocaleId),
                                new SqlParam("@FITEMID", System.Data.DbType.AnsiString, paramObject_L.Id),
                                new SqlParam("@FPKID", System.Data.DbType.AnsiString, paramObject_L.PkId),
                                new SqlParam("@FNAME", System.Data.DbType.String,paramObject_L.Name.Trim())
                            }
                        ));
                    }
                    // Both statements commit together, and without Complete the scope rolls back.
                    using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Required))
                    {
                        DBUtils.ExecuteBatch(ctx, lstSqlObjects);
                        scope.Complete();
                    }
                    return this._results;
                }

                paramObject = pObject as PermissionObject;
                // The stored object is loaded first, only to decide whether its old rows must be
                // removed.
                DynamicObject[] permissionObjDynamics = GetPermissionObjectData(ctx, paramObject.Id);
                FormMetadata permissionObjMeta = GetFormMetadata(ctx, FormIdConst.SEC_PermissionObject);
                // The preset is converted using the permission object form's dynamic type. A null
                // result returns before any database change.
                DynamicObject dynamic = pObject.BuildDynamicObject(permissionObjMeta.BusinessInfo.GetDynamicObjectType());
                if (dynamic == null)
                {
                    return this._results;
                }
                // The head and entry rows are deleted and the new object is saved in one
                // transaction, so a failed save leaves the old rows in place.
                using (KDTransactionScope scope = new KDTransactionScope(TransactionScopeOption.Required))
                {
                    if (!ListUtils.IsEmpty(permissionObjDynamics))
                    {
                        SqlParam param = new SqlParam("@FITEMID", System.Data.DbType.AnsiString, paramObject.Id);
                        DBUtils.Execute(ctx, "DELETE FROM T_SEC_PermissionObject WHERE FITEMID =@FITEMID", param);
                        DBUtils.Execute(ctx, "DELETE FROM T_SEC_PermissionObjectEntry WHERE FITEMID =@FITEMID", param);
                    }
                    service.Save(ctx, new DynamicObject[] { dynamic });
                    scope.Complete();
                }
            }

            // This step also runs after the full-import branch, and it is the only step when
            // bAddNotExistsData is false.
            paramObject = pObject as PermissionObject;

            //单据存在，操作新增
            if (paramObject != null && !StringUtils.IsEmpty(paramObject.Id))
            {
                // The object is reloaded here, so after a full import it reflects what was just
                // saved.
                DynamicObject[] permissionObjDynamics = GetPermissionObjectData(ctx, paramObject.Id);
                if (!ListUtils.IsEmpty(permissionObjDynamics))
                {
                    DynamicObjectCollection coll = permissionObjDynamics[0]["FEntityPermission"] as DynamicObjectCollection;
                    // Collects the item ids already linked. Any preset item whose Id is missing is
                    // appended as a new entry. For example, stored items A and B with preset items
                    // B and C add only C.
                    var ids = coll.Select(p => p["FPermissionItemId_Id"].ToString()).ToList();
                    var newItems = paramObject.items.Where(p => !ids.Contains(p.Id));
                    bool isChanged = false;
                    foreach (var item in newItems)
                    {
                        // A new entry row uses the collection's item type and sets only the
                        // permission item reference id.
                        DynamicObject permissionItemObj = new DynamicObject(coll.DynamicCollectionItemPropertyType);
                        permissionItemObj["FPermissionItemId_Id"] = item.Id;
                        coll.Add(permissionItemObj);
                        isChanged = true;
                    }
                    // The object is saved only when at least one entry was added, so an unchanged
                    // object causes no write.
                    if (isChanged)
                    {
                        service.Save(ctx, new DynamicObject[] { permissionObjDynamics[0] });
                    }
                }
            }
            return this._results;

        }

        /// <summary>
        /// 加载动态对象数据
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="strFormId">单据标识</param>
        /// <param name="selectorInfos">选择列</param>
        /// <param name="filter">过滤条件</param>
        private DynamicObject[] LoadDynamicObjectData(Context ctx, string strFormId, List<SelectorItemInfo> selectorInfos, OQLFilter filter)
        {
            ViewService service = new ViewService();
            FormMetadata meta = GetFormMetadata(ctx, strFormId);
            return service.Load(ctx, meta.BusinessInfo, selectorInfos, filter);
        }

        /// <summary>
        /// 获取指定表单元数据
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="strFormId">单据Id</param>
        /// <returns></returns>
        private FormMetadata GetFormMetadata(Context ctx, string strFormId)
        {
            MetaDataService service = new MetaDataService();
            // The cache key joins the database id, form id and metadata version. A new metadata
            // version therefore misses the cache and triggers a fresh load, while entries for
            // older versions stay in the dictionary.
            string cacheKey = ctx.DBId + strFormId + service.GetFormMetaDataVerion(ctx, strFormId);
            FormMetadata meta;

            if (!dctFormMetadata.TryGetValue(cacheKey, out meta))
            {
                meta = service.Load(ctx, strFormId, true) as FormMetadata;
                dctFormMetadata[cacheKey] = meta;
            }

            return meta;
        }

        /// <summary>
        /// 收集预置数据后进行操作
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="needInsertPredata">预置数据</param>
        protected override void AfterGatherPreData(Context ctx, IPreInsertData needInsertPredata)
        {
            if (needInsertPredata == null)
            {
                // Null data skips both gathering and the base call.
                return;
            }
            PermissionObject paramObject;
            List<IPreInsertData> listPreData;
            if (needInsertPredata is PermissionObject)
            {
                paramObject = needInsertPredata as PermissionObject;
                foreach (var p in paramObject.items)
                {
                    // Only items that report complete data are gathered, and each one takes the
                    // parent object's CDT before it is added.
                    if (p.IsCompletedData())
                    {
                        p.CDT = needInsertPredata.CDT;
                        listPreData = GetGatherPreData(ctx, this.gatherPermissionItemPreDatas);
                        bool addNew = true;
                        Gather(listPreData, p, ref addNew);
                    }
                }
            }
            else if (needInsertPredata is PermissionObject_L)
            {
                var paramObject_L = needInsertPredata as PermissionObject_L;
                foreach (var p in paramObject_L.items)
                {
                    if (p.IsCompletedData())
                    {
                        p.CDT = needInsertPredata.CDT;
                        var listPredata_L = GetGatherPreData(ctx, this.gatherPermissionItem_LPreDatas);
                        bool addNew = true;
                        Gather(listPredata_L, p, ref addNew);
                    }
                }
            }
            // The base handling runs after the items have been copied into the gather lists.
            base.AfterGatherPreData(ctx, needInsertPredata);
        }

        /// <summary>
        /// 完善字符串位数
        /// </summary>
        /// <param name="i">数值</param>
        /// <returns></returns>
        private string GetNumber(int i)
        {
            // Pads to four characters with leading zeros, so 7 gives 0007 and 42 gives 0042. A
            // value whose text already has four or more characters, such as 12345, comes back
            // unchanged.
            var j = i.ToString().Length;
            if (j > 3)
            {
                return i.ToString();
            }
            string zero = "0000";
            return zero.Substring(0, 4 - j) + i;
        }

        public override List<ExecuteResult> Clear(Context ctx)
        {
            // Resets one fixed permission item: it sets that item's group, replaces its entry rows
            // with a single fixed entry, and then runs the base clear. Deleting before the insert
            // keeps the fixed entry from appearing twice.
            DBUtils.Execute(ctx, "UPDATE T_SEC_PERMISSIONITEM SET FGROUP = '2' WHERE FITEMID = '4ce350fdd203407cab4939d50f0022cc'");
            DBUtils.Execute(ctx, "DELETE T_SEC_PermissionItemEntry WHERE fitemid = '4ce350fdd203407cab4939d50f0022cc'");
            DBUtils.Execute(ctx, "INSERT INTO T_SEC_PermissionItemEntry(FITEMID,FENTRYID,FPREPERITEMID) VALUES ('4ce350fdd203407cab4939d50f0022cc','6b26276682044d9b98d52560c5963bc7','6e44119a58cb4a8e86f6c385e14a17ad') ");
            return base.Clear(ctx);
        }

        /// <summary>
        /// Static, so all instances and threads share it. A ConcurrentDictionary keeps concurrent
        /// lookups and writes from corrupting the map.
        /// </summary>
        static System.Collections.Concurrent.ConcurrentDictionary<string, FormMetadata> dctFormMetadata =
            new System.Collections.Concurrent.ConcurrentDictionary<string, FormMetadata>();
    }
}

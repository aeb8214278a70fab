/*
 * Looks up and caches base-data primary keys, and finds which business objects still reference
 * given base-data records. The key lookups resolve a per-organization key from a master id or from
 * a number, and keep hits in a cache partitioned by database and this type's name. The reference
 * check gets candidate table and column pairs from GetBaseDataRefItem. It trims them with
 * inheritance rules and picks a SQL strategy by id count and result cap. It then drops hits where
 * a record only points at itself. GetBaseDataRefList is a second path that joins entry tables up
 * to the head table so it can also return bill numbers. Column types are checked only after a
 * database error, to turn type mismatches into a business message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Base.Object;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// K3 Cloud基础资料相关服务接口
    /// </summary>
    public class BaseDataService : IBaseDataService
    {

        #region 获取基础资料Id
        #region GetBaseDataPkId
        /// <summary>
        /// Returns the per-organization primary key for a master id. The cache is read before the
        /// policy check, so an entry stored by CacheBaseDataPkId under the same key is returned
        /// whatever the policy now is.
        /// </summary>
        public object GetBaseDataPkId(Context ctx, BusinessInfo businessInfo, string formId, object masterId, long userOrgId)
        {
            // Key shape is shared with CacheBaseDataPkId; formId "F", masterId 100 and org 1 give
            // "F_100_1_BaseDataCacheObject".
            string KEY = string.Format("{0}_{1}_{2}_BaseDataCacheObject", formId, masterId, userOrgId);
            object cacheValue = CacheUtil.GetCache(ctx.DBId, GetType().FullName, KEY);
            if (cacheValue != null)
            {
                return cacheValue;
            }
            // The policy comes back as the enum's numeric text, so it is compared with the
            // DistinguishEachOrg value formatted with "D"; any other policy means master id and
            // record id coincide.
            string policytype = this.GetBaseDataPolicyType(ctx, formId);
            if (policytype != Convert.ToInt32(BOSEnums.Enu_BaseDataPolicyType.DistinguishEachOrg).ToString("D"))
            {
                return masterId;
            }
            Form form = businessInfo.GetForm();
            // Without a master key field or a use-org field there is nothing to filter on, and the
            // method falls through to the empty default.
            if (!string.IsNullOrWhiteSpace(form.MasterPKFieldName) && !string.IsNullOrWhiteSpace(form.UseOrgFieldKey))
            {
                OQLFilter filters = new OQLFilter();
                // A LongString key is quoted and has its single quotes doubled, so a master id of
                // O'K becomes 'O''K'; numeric keys are inserted as they are.
                string filterStr = string.Format(" {0} = {1} and {2} = {3} ",
                    form.MasterPKFieldName,
                    form.PkFieldType == EnumPkFieldType.LongString ? string.Format("'{0}'", Convert.ToString(masterId).Replace("'", "''")) : masterId.ToString(),
                    form.UseOrgFieldKey, userOrgId);
                filters.Add(new OQLFilterHeadEntityItem() { FilterString = filterStr });
                BusinessDataReader reader = new BusinessDataReader(ctx);
                var selectors = new List<SelectorItemInfo>() { new SelectorItemInfo(form.PkFieldName) };//查主键

                var reslutVal = reader.Load(businessInfo, selectors, filters);
                if (reslutVal.Length > 0)
                {
                    // Only a found key is cached; a miss is not stored and queries the database
                    // again on the next call.
                    CacheUtil.SetCache(ctx.DBId, GetType().FullName, KEY, reslutVal[0]["Id"]);
                    return reslutVal[0]["Id"];
                }
            }
            // The not-found value matches the key type: 0 for integer and long keys, an empty
            // string for all others.
            if (form.PkFieldType == EnumPkFieldType.Integer || form.PkFieldType == EnumPkFieldType.LongInteger)
            {
                return 0;
            }
            return "";
        }
        #endregion

        #region GetBaseDataPkIdByNumber
        /// <summary>
        /// Same lookup with no auxiliary parent id, which also gives a cache key ending in
        /// "__BaseDataCachePKObject" after the org id.
        /// </summary>
        public object GetBaseDataPkIdByNumber(Context ctx, string formId, string number, long userOrgId)
        {
            return this.GetBaseDataPkIdByNumber(ctx, formId, number, userOrgId, string.Empty);
        }

        /// <summary>
        /// Finds a primary key by the form's number field, optionally narrowed by an auxiliary
        /// parent id and by using organization. It returns null when the metadata cannot be loaded,
        /// the form has no number field or no row matches.
        /// </summary>
        public object GetBaseDataPkIdByNumber(Context ctx, string formId, string number, long userOrgId, string assistantPid)
        {
            // The cache suffix differs from GetBaseDataPkId's key, so the two lookups never read
            // each other's entries even for equal values.
            string KEY = string.Format("{0}_{1}_{2}_{3}_BaseDataCachePKObject", formId, number, userOrgId, assistantPid);
            object cacheValue = CacheUtil.GetCache(ctx.DBId, GetType().FullName, KEY);
            if (cacheValue != null)
            {
                return cacheValue;
            }

            IMetaDataService metaDataService = new MetaDataService();
            // Metadata is loaded on every cache miss, so a form id that has no metadata pays for a
            // metadata load each time it is asked.
            FormMetadata formMetadata = metaDataService.Load(ctx, formId, true) as FormMetadata;
            if (null == formMetadata)
            {
                return null;
            }

            Form form = formMetadata.BusinessInfo.GetForm();
            if (!String.IsNullOrWhiteSpace(form.NumberFieldKey))
            {
                List<SqlParam> sqlParams = new List<SqlParam>();

                StringBuilder sb = new StringBuilder();
                // The table comes from the entity that owns the number field, which need not be
                // the head table of the form.
                string tableName = formMetadata.BusinessInfo.GetField(form.NumberFieldKey).Entity.TableName;
                sb.AppendFormat("SELECT TOP 1 {0} FROM {1} WHERE {2}=@FNUMBER ", form.PkFieldName, tableName, form.NumberFieldKey);
                sqlParams.Add(new SqlParam("FNUMBER", KDDbType.AnsiString, number));
                // The FID filter is applied only for the auxiliary-data selection form and only
                // when a parent id is given; for other forms a passed parent id only changes the
                // cache key.
                if (form.Id == "BOS_ASSISTANTDATA_SELECT" && !string.IsNullOrWhiteSpace(assistantPid))
                {
                    sb.Append(" AND FID = @FID ");
                    sqlParams.Add(new SqlParam("FID", KDDbType.AnsiString, assistantPid));
                }

                // The org condition is added only when the form's strategy type passes the
                // org-separation check, so shared data is matched by number alone.
                if (!String.IsNullOrWhiteSpace(form.UseOrgFieldKey) && BaseDataField.CheckOrgSeprStrategyType((Enu_BaseDataStrategyType)form.StrategyType))
                {
                    sb.AppendFormat(" AND {0} = @FUSERORGID", form.UseOrgFieldKey);
                    sqlParams.Add(new SqlParam("FUSERORGID", KDDbType.Int64, userOrgId));
                }

                // With TOP 1 and no ORDER BY, duplicate numbers yield an arbitrary one of the
                // matching keys.
                object reslutVal = DBUtils.ExecuteScalar(ctx, sb.ToString(), (object)null, sqlParams.ToArray()); //查主键
                if (reslutVal != null)
                {
                    CacheUtil.SetCache(ctx.DBId, GetType().FullName, KEY, reslutVal);
                }
                return reslutVal;
            }

            return null;
        }
        #endregion

        #region CacheBaseDataPkId
        /// <summary>
        /// Seeds the cache read by GetBaseDataPkId. Nothing is stored unless the form uses the
        /// DistinguishEachOrg policy, matching the cases in which that lookup would query the
        /// database.
        /// </summary>
        public void CacheBaseDataPkId(Context ctx, string formId, object masterId, long userOrgId, object pkId)
        {
            string policytype = this.GetBaseDataPolicyType(ctx, formId);
            if (policytype != Convert.ToInt32(BOSEnums.Enu_BaseDataPolicyType.DistinguishEachOrg).ToString("D"))
            {
                return;
            }
            // Must stay identical to the key format in GetBaseDataPkId, or seeded values are never
            // found.
            string KEY = string.Format("{0}_{1}_{2}_BaseDataCacheObject", formId, masterId, userOrgId);
            CacheUtil.SetCache(ctx.DBId, GetType().FullName, KEY, pkId);
        }
        #endregion
        #endregion

        #region 基础资料引用检查

        #region 删除前检查
        /// <summary>
        /// Returns references to the given base-data ids. resultCount -1 means all references; 1
        /// means at most one per id, with a query strategy chosen by the number of ids. Any other
        /// positive value means up to that many per id. Self-references found inside the base-data
        /// records are removed at the end.
        /// </summary>
        public List<BaseDataRefResult> CheckBaseDataRefInfo(Context ctx, string baseDataFromId, object[] ids, Type pkType, List<ObjectTypeRef> exceptItems = null, int resultCount = -1)
        {
            // Zero and values below -1 are rejected before any query runs.
            if (resultCount != -1 && resultCount <= 0)
                throw new ArgumentException("not suitable resultCount=" + resultCount);
            List<BaseDataRefResult> result = new List<BaseDataRefResult>();
            if (ids.IsEmpty()) return result;
            List<BaseDataRefItem> datas = this.GetBaseDataRefItem(ctx, baseDataFromId, exceptItems);
            if (datas.IsEmpty())
            {
                return result;
            }
            // Inheritance trimming is applied before the strategy choice, so every branch sees the
            // same reduced list of tables.
            List<BaseDataRefItem> diff = this.GetBaseDataRefItemInherit(baseDataFromId, datas);
            // One id with a cap of 1 uses UNION ALL batches of TOP 1 queries that stop at the
            // first batch with a hit. One id with -1 or a cap above 1 goes to the final branch
            // instead.
            if (ids.Length == 1 && resultCount == 1)
            {
                List<BaseDataRefResult> list = this.GetDataRefResults(ctx, baseDataFromId, diff, ids[0], pkType);
                if (list.Count > 0)
                {
                    result.AddRange(list.Take(1));
                }
            }
            else if (ids.Length > 1 && ids.Length < 21 && resultCount == 1)
            {
                // 2 to 20 ids use literal IN lists that shrink as ids are found; afterwards one
                // result is kept per distinct Id, in first-seen order.
                List<BaseDataRefResult> listTmp = this.GetDataRefResultsIn(ctx, baseDataFromId, diff, ids, pkType);
                var availListTmpIds = listTmp.Select(m => m.Id).Distinct();
                result.AddRange(availListTmpIds.Select(id => listTmp.FirstOrDefault(m => m.Id == id)));
            }
            else if (ids.Length > 20 && resultCount == 1)
            {
                // More than 20 ids use a table-valued parameter in place of a literal list, with
                // the same narrowing and one-per-id reduction.
                List<BaseDataRefResult> listTmp = this.GetDataRefResultsTab(ctx, baseDataFromId, diff, ids, pkType);
                var availListTmpIds = listTmp.Select(m => m.Id).Distinct();
                result.AddRange(availListTmpIds.Select(id => listTmp.FirstOrDefault(m => m.Id == id)));
            }
            else
            {
                // The final branch queries every table for every id with no early stop.
                List<BaseDataRefResult> listTmp = this.GetDataRefResultsAll(ctx, baseDataFromId, diff, ids, pkType);
                // With -1 the whole list is taken here; the loop below then adds nothing, because
                // Take(-1) yields an empty sequence. A positive cap such as 3 keeps the first
                // three rows of each Id.
                if (resultCount == -1) result.AddRange(listTmp);
                var availListTmpIds = listTmp.Select(m => m.Id).Distinct();
                foreach (var id in availListTmpIds)
                {
                    result.AddRange(listTmp.Where(m => m.Id == id).Take(resultCount));
                }
            }

            if (result.Count <= 0)
                return result;
            // Hits from the base-data form itself, or from a form whose inherit path contains
            // ",baseDataFromId,", are candidates for self-reference; all other hits are kept as
            // found.
            List<BaseDataRefResult> listEqualForm = result.Where(a => StringUtils.EqualsIgnoreCase(a.FormId, baseDataFromId)).ToList();
            List<BaseDataRefResult> listNotEqualForm = result.Except(listEqualForm).ToList();
            foreach (BaseDataRefResult tempResult in listNotEqualForm)
            {
                List<BaseDataRefItem> bdTempResult = diff.Where(a => StringUtils.EqualsIgnoreCase(a.FOBJECTTYPEID, tempResult.FormId)).ToList();
                foreach (BaseDataRefItem bdTemp in bdTempResult)
                {
                    if (bdTemp.FINHERITPATH.IndexOf(string.Format(",{0},", baseDataFromId), StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        listEqualForm.Add(tempResult);
                        break;
                    }
                }
            }
            // Distinct relies on BaseDataRefResult's equality, so it removes the twice-added
            // candidates only when they are the same instance or compare equal.
            listEqualForm = listEqualForm.Distinct().ToList();
            if (listEqualForm.Count <= 0)
            {
                return result;
            }
            IMetaDataService metaService = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata formMetadata = metaService.Load(ctx, baseDataFromId, true) as FormMetadata;
            IViewService viewService = ServiceHelper.GetService<IViewService>();
            object[] pkArray = listEqualForm.Select(n => n.Id).Distinct().ToArray();
            // Candidate ids are loaded as full base-data records so the referencing field values
            // can be read from each entity.
            DynamicObject[] dataEntitys = viewService.Load(ctx, pkArray, formMetadata.BusinessInfo.GetDynamicObjectType());
            foreach (DynamicObject dataEntity in dataEntitys)
            {
                // The set is parsed from one record, so FindByEntityKey later returns only rows of
                // that record.
                ExtendedDataEntitySet entitySet = this.CreateExtendedDataEntitySet(formMetadata.BusinessInfo, dataEntity);
                string pkValue = ObjectUtils.GetString(dataEntity["Id"]);
                List<BaseDataRefResult> refResults = listEqualForm.Where(a => StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(a.Id), pkValue)).ToList();
                foreach (BaseDataRefResult refResult in refResults)
                {
                    List<BaseDataRefItem> bds = diff.Where(a => StringUtils.EqualsIgnoreCase(a.FOBJECTTYPEID, refResult.FormId)).ToList();
                    // Every entity is tried against each matching reference item; a result is
                    // removed once per match, and Remove only removes the first equal element.
                    foreach (Entity entity in formMetadata.BusinessInfo.Entrys)
                    {
                        foreach (BaseDataRefItem bd in bds)
                        {
                            if (this.IsCheckRefTableSameDynObj(entitySet, entity, bd, entity.TableName, pkValue))
                            {
                                result.Remove(refResult);
                            }
                            // Split tables are stored as "<table>_<suffix>", so a reference on
                            // T_X_1 is checked against entity T_X with suffix "1".
                            if (entity.SplitTables != null && entity.SplitTables.Count > 0)
                            {
                                foreach (SplitTable splitEntity in entity.SplitTables)
                                {
                                    if (this.IsCheckRefTableSameDynObj(entitySet, entity, bd, entity.TableName + "_" + splitEntity.Suffix, pkValue))
                                    {
                                        result.Remove(refResult);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;

        }

        /// <summary>
        /// Wraps one record in an ExtendedDataEntitySet so its entity rows can be looked up by
        /// entity key.
        /// </summary>
        private ExtendedDataEntitySet CreateExtendedDataEntitySet(BusinessInfo businessInfo, DynamicObject dataEntity)
        {
            ExtendedDataEntitySet entitySet = new ExtendedDataEntitySet();
            entitySet.Parse(new List<DynamicObject>() { dataEntity }, businessInfo);
            return entitySet;
        }

        /// <summary>
        /// Returns true when the reference item points at this entity's table and some row of that
        /// entity holds the record's own primary key. A base-data record whose parent field names
        /// itself is therefore not counted as an outside reference.
        /// </summary>
        private bool IsCheckRefTableSameDynObj(ExtendedDataEntitySet dataEntitySet, Entity entity, BaseDataRefItem refItem, string tableName, string pkValue)
        {
            //检查基础资料的引用中的表名，是不是和当前FXX表名相同
            if (!StringUtils.EqualsIgnoreCase(refItem.FTABLENAME, tableName))
            {
                return false;
            }
            // The match is by physical column name, but the value is read through the field's
            // property name.
            Field refField = entity.Fields.FirstOrDefault(f => StringUtils.EqualsIgnoreCase(f.FieldName, refItem.FFIELDNAME));
            //如果引用的字段不是基础资料类型，或者没有属性名，直接返回false
            if (!(refField is BaseDataField) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(refField.PropertyName))
            {
                return false;
            }
            // A base-data field stores its key under "<PropertyName>_Id", so a field with property
            // "FParent" is read as "FParent_Id"; values are compared as case-insensitive strings.
            ExtendedDataEntity[] entities = dataEntitySet.FindByEntityKey(entity.Key);
            if (entities.Any(e => StringUtils.EqualsIgnoreCase(ObjectUtils.GetString(e.DataEntity[refField.PropertyName + "_Id"]), pkValue)))
            {
                return true;
            }
            //检查引用的字段指向的内容是不是和基础资料相同
            return false;
        }

        /// <summary>
        /// 删除基础资料前，检查是否被其他单据引用
        /// </summary>
        /// <param name="ctx">上下文对象</param>
        /// <param name="baseDataFromId">基础资料FormId</param>
        /// <param name="ids">基础资料记录Ids</param>
        /// <param name="exceptItems">可以忽略的引用类型列表</param>
        /// <returns>引用项列表</returns>
        public BaseDataRefResult[] GetBaseDataRefInfo(Context ctx, string baseDataFromId, object[] ids, Type pkType, List<ObjectTypeRef> exceptItems = null)
        {
            // Uses the default cap of -1, so every reference of every id is returned; an empty
            // list becomes an empty array.
            List<BaseDataRefResult> result = this.CheckBaseDataRefInfo(ctx, baseDataFromId, ids, pkType, exceptItems);
            if (!result.IsEmpty()) return result.ToArray();
            return new BaseDataRefResult[0];
        }
        /// <summary>
        /// Trims reference items along inheritance. Extension items whose inherit path contains the
        /// checked form are skipped. So is any item whose form begins the inherit path of some
        /// extension item, since the extension entry stands for it. Items whose path mentions
        /// PLM_CFG_BASE are also skipped.
        /// </summary>
        private List<BaseDataRefItem> GetBaseDataRefItemInherit(string baseDataFromId, List<BaseDataRefItem> datas)
        {
            // 枚举：继承扩展来源的元数据类型
            var intEnu_DevType_Extend = 2;
            // Only paths of extension items (dev type 2) are collected, so base forms are
            // recognized only when something in this list extends them.
            var inheritPath = datas.Where(x => x.FDEVTYPE == intEnu_DevType_Extend).Select(m => m.FINHERITPATH).Distinct().ToArray();
            var diff = new List<BaseDataRefItem>();

            foreach (var data in datas)
            {
                // 当前元数据继承业务模型，且业务模型是本次携带过来的，忽略当前元数据的优先级，以业务模型为唯一比较对象
                if (data.FDEVTYPE == intEnu_DevType_Extend && data.FINHERITPATH.Contains(string.Format(",{0},", baseDataFromId)))
                    continue;

                bool inInheritPath = false;
                var strDestMetaDataId = string.Format(",{0},", data.FOBJECTTYPEID);
                // Paths are compared by prefix: with an extension path ",A,B," an item whose
                // object type id is A gives ",A," and is dropped, while an item for B is kept.
                foreach (var paths in inheritPath)
                {
                    if (paths.StartsWith(strDestMetaDataId, StringComparison.OrdinalIgnoreCase))
                    {
                        inInheritPath = true;
                        break;
                    }
                }

                // The IndexOf test removes every item whose inherit path contains PLM_CFG_BASE in
                // any case.
                if (!inInheritPath && data.FINHERITPATH.IndexOf("PLM_CFG_BASE", StringComparison.OrdinalIgnoreCase) <= -1)//避免其他地方有严重依赖这个类型的单据，反而影响了其他单据
                    diff.Add(data);
            }
            return diff;
        }
        #region 方案一：在基础资料本体进行存在性检查

        /// <summary>
        /// Checks one id against the reference items and stops at the first batch that returns a
        /// row. A null id gives an empty list without querying.
        /// </summary>
        private List<BaseDataRefResult> GetDataRefResults(Context ctx, string baseDataFromId, List<BaseDataRefItem> datas, object id, Type pkType)
        {
            List<BaseDataRefResult> result = new List<BaseDataRefResult>();
            if (null == id)
            {
                return result;
            }
            StringBuilder sb = new StringBuilder();
            string idStr = Convert.ToString(id).Replace("'", "''");
            // String keys are quoted with doubled single quotes; other key types are inserted as
            // they format, so pkType must agree with the column type or the database raises an
            // error.
            string f = pkType == typeof(String) ? string.Format(" = '{0}'", idStr) : string.Format(" = {0}", id);

            int count = datas.Count;
            // The flush test (i > 0 && i % 20 == 0) makes the first batch hold items 0 to 20,
            // which is 21 queries. Later batches hold 20, for example items 21 to 40, and the last
            // item always flushes what remains.
            int maxSetCount = 20;//每组合并20次
            List<BaseDataRefItem> inBaseDataRefItems = new List<BaseDataRefItem>();
            int i = 0; int j = 0;

            for (; i < count; i++)
            {
                // j is 0 only for the first statement of a batch, so UNION ALL goes between
                // statements and never before the first.
                if (j == 1)
                    sb.AppendLine("UNION ALL");
                var data = datas[i];
                inBaseDataRefItems.Add(data);
                sb.AppendLine(string.Format("SELECT TOP 1 '{0}' AS Field1,'{1}' as Field2,'{2}' as Field3 FROM {3} T1 WITH(NOLOCK) WHERE T1.{4}{5} ",
                    idStr, data.FOBJECTTYPEID, data.FOBJECTTYPENAME.Replace("'", "''"), data.FTABLENAME, data.FFIELDNAME, f));
                if (j == 0) j = 1;
                if ((i > 0 && i % maxSetCount == 0) || i == count - 1)//20次合并进行sql查询作检查
                {
                    try
                    {
                        // Only the first row of the whole batch is kept, giving at most one result
                        // for the id.
                        result.AddRange(this.ExecuteReader(ctx, sb.ToString(), 1));
                    }
                    catch (Exception ex)//DbEngineException
                    {
                        // On a database error each item of the failed batch has its column type
                        // checked. The first mismatch becomes a business exception naming that
                        // form and field; otherwise the original exception is logged and rethrown.
                        if (ex is KDExceptionDatabase || ex is SqlException)
                        {
                            foreach (BaseDataRefItem data_ in inBaseDataRefItems)//检查哪些项存在基础资料类型不一致问题
                            {
                                bool isPassed = this.CheckDataRefType(ctx, data_.FTABLENAME, data_.FFIELDNAME, pkType);
                                if (!isPassed)
                                {
                                    Logger.Error("BOS CheckBaseDataRefInfo", string.Format("基础资料主键类型与业务对象{0}（标识：{1}）上基础资料字段{2}的数据库类型不一致，SQL：{3}",
                      data_.FOBJECTTYPENAME, data_.FOBJECTTYPEID, data_.FFIELDNAME, sb), ex);
                                    throw new KDBusinessException("BOS CheckBaseDataRefInfo", string.Format(ResManager.LoadKDString("所选基础资料的主键类型，与“{0}（标识：{1}）”上对应的基础资料字段{2}的数据库类型不一致，请检查",
                      "0151515155404000025328", SubSystemType.BOS),
                      data_.FOBJECTTYPENAME, data_.FOBJECTTYPEID, data_.FFIELDNAME));
                                }
                            }
                        }
                        Logger.Error("BOS CheckBaseDataRefInfo", string.Format("异常SQL：{0}", sb), ex);
                        throw;
                    }
                    // A hit ends the loop, so later batches are never queried; the batch state is
                    // reset only when the loop continues.
                    if (result.Count > 0) break;
                    j = 0;
                    sb.Clear();
                    inBaseDataRefItems.Clear();
                }
            }
            return result;
        }

        /// <summary>
        /// Queries tables one at a time with an IN list of the ids still unreferenced, stopping as
        /// soon as every id has a hit. With 5 ids and 3 found in the first table, the next table is
        /// asked only about the other 2.
        /// </summary>
        private List<BaseDataRefResult> GetDataRefResultsIn(Context ctx, string baseDataFromId, List<BaseDataRefItem> datas, object[] ids, Type pkType)
        {
            List<BaseDataRefResult> result = new List<BaseDataRefResult>();
            StringBuilder sb = new StringBuilder();
            // String keys are quoted and escaped; any other type is joined unquoted.
            string f2 = pkType == typeof(String) ? string.Format(@" IN ('{0}')", string.Join(@"','", ids.Select(m => Convert.ToString(m).Replace("'", "''")))) : string.Format(@" IN({0})", string.Join(@",", ids));

            int count = datas.Count;
            int i = 0;
            for (; i < count; i++)
            {
                var data = datas[i];

                sb.AppendLine(string.Format("SELECT DISTINCT {0} AS Field1,'{1}' as Field2,'{2}' as Field3 FROM {3} T1 WITH(NOLOCK) WHERE T1.{0}{4} ",
                    data.FFIELDNAME, data.FOBJECTTYPEID, data.FOBJECTTYPENAME.Replace("'", "''"), data.FTABLENAME, f2));
                try//查询 找到一笔即返回
                {
                    result.AddRange(this.ExecuteReader(ctx, sb.ToString(), -1));
                }
                catch (Exception ex)//DbEngineException
                {
                    if (ex is KDExceptionDatabase || ex is SqlException)
                    {
                        bool isPassed = this.CheckDataRefType(ctx, data.FTABLENAME, data.FFIELDNAME, pkType);
                        if (!isPassed)
                        {
                            Logger.Error("BOS CheckBaseDataRefInfo", string.Format("基础资料主键类型与业务对象{0}（标识：{1}）上基础资料字段{2}的数据库类型不一致，SQL：{3}",
                          data.FOBJECTTYPENAME, data.FOBJECTTYPEID, data.FFIELDNAME, sb), ex);
                            throw new KDBusinessException("BOS CheckBaseDataRefInfo", string.Format(ResManager.LoadKDString("所选基础资料的主键类型，与“{0}（标识：{1}）”上对应的基础资料字段{2}的数据库类型不一致，请检查",
                          "0151515155404000025328", SubSystemType.BOS),
                          data.FOBJECTTYPENAME, data.FOBJECTTYPEID, data.FFIELDNAME));
                        }
                    }
                    Logger.Error("BOS CheckBaseDataRefInfo", string.Format("异常SQL：{0}", sb), ex);
                    throw;
                }
                // Both sequences are lazy and read the result list when notInLists is enumerated,
                // so they reflect every row gathered so far.
                var listExists = result.Select(m => m.Id).Distinct();
                var notInLists = ids.Where(m => !listExists.Contains(m));
                if (!notInLists.Any())
                    break;
                else
                {
                    // The rebuilt list quotes everything except Int32 and Int64 keys, a different
                    // test from the first build, which quotes only String keys.
                    f2 = (pkType == typeof(Int32) || pkType == typeof(Int64)) ? string.Format(@" IN({0})", string.Join(",", notInLists))
                        : string.Format(@" IN ('{0}')", string.Join("','", notInLists.Select(m => Convert.ToString(m).Replace("'", "''"))));
                    sb.Clear();
                }
            }
            return result;
        }

        /// <summary>
        /// Same narrowing as GetDataRefResultsIn, but the ids travel in one table-valued parameter
        /// instead of literal SQL text, which suits the more-than-20 case.
        /// </summary>
        private List<BaseDataRefResult> GetDataRefResultsTab(Context ctx, string baseDataFromId, List<BaseDataRefItem> datas, object[] ids, Type pkType)
        {
            List<BaseDataRefResult> result = new List<BaseDataRefResult>();
            // Duplicates are removed first so the parameter row count and the found-id comparison
            // work on unique ids.
            object[] idrels = ids.Distinct().ToArray();
            var idrelsEn = idrels.AsEnumerable();
            // Integer keys use the int table type with cardinality 1; string keys use the varchar
            // table type with cardinality 2.
            KDDbType kDDbType = KDDbType.udt_inttable;
            var cardinalityV = 1;
            if (pkType == typeof(String))
            {
                kDDbType = KDDbType.udt_varchartable;
                cardinalityV = 2;
            }

            // The fragment from GetSqlWithCardinality is used as the subquery whose rows are
            // matched by b.FID in the EXISTS clause, so its alias and column must stay as the
            // statement expects.
            var strIds = StringUtils.GetSqlWithCardinality(idrelsEn.Count(), "@ids", cardinalityV);
            int count = datas.Count;
            int i = 0;
            for (; i < count; i++)
            {
                var data = datas[i];
                var strSql = string.Format(@"SELECT DISTINCT {0} AS Field1,'{1}' as Field2,'{2}' as Field3 FROM {3} T1 WITH(NOLOCK) WHERE EXISTS({4} WHERE b.FID=T1.{0}) ",
                    data.FFIELDNAME, data.FOBJECTTYPEID, data.FOBJECTTYPENAME.Replace("'", "''"), data.FTABLENAME, strIds);
                try//查询
                {
                    // Each query passes only the ids still unreferenced, and the fragment is
                    // rebuilt below with their new count.
                    result.AddRange(this.ExecuteReader(ctx, strSql, -1, new SqlParam("@ids", kDDbType, idrelsEn.ToArray())));
                }
                catch (Exception ex)//DbEngineException
                {
                    if (ex is KDExceptionDatabase || ex is SqlException)
                    {
                        bool isPassed = this.CheckDataRefType(ctx, data.FTABLENAME, data.FFIELDNAME, pkType);
                        if (!isPassed)
                        {
                            Logger.Error("BOS CheckBaseDataRefInfo", string.Format("基础资料主键类型与业务对象{0}（标识：{1}）上基础资料字段{2}的数据库类型不一致，SQL：{3}",
                          data.FOBJECTTYPENAME, data.FOBJECTTYPEID, data.FFIELDNAME, strSql), ex);
                            throw new KDBusinessException("BOS CheckBaseDataRefInfo", string.Format(ResManager.LoadKDString("所选基础资料的主键类型，与“{0}（标识：{1}）”上对应的基础资料字段{2}的数据库类型不一致，请检查",
                          "0151515155404000025328", SubSystemType.BOS),
                          data.FOBJECTTYPENAME, data.FOBJECTTYPEID, data.FFIELDNAME));
                        }
                    }
                    Logger.Error("BOS CheckBaseDataRefInfo", string.Format("异常SQL：{0}", strSql), ex);
                    throw;
                }
                var listExists = result.Select(m => m.Id).Distinct();
                // idrelsEn is lazy over listExists, which reads the result list, so each later use
                // sees the current set of found ids.
                idrelsEn = idrels.Where(m => !listExists.Contains(m));
                if (!idrelsEn.Any())
                {
                    break;
                }
                else
                {
                    strIds = StringUtils.GetSqlWithCardinality(idrelsEn.Count(), "@ids", cardinalityV);
                }
            }
            return result;
        }

        /// <summary>
        /// Runs every reference table against all ids and keeps every row, for callers that want -1
        /// or a cap above 1. Unlike the other strategies it reads without NOLOCK and never narrows
        /// the id list.
        /// </summary>
        private List<BaseDataRefResult> GetDataRefResultsAll(Context ctx, string baseDataFromId, List<BaseDataRefItem> datas, object[] ids, Type pkType)
        {
            List<BaseDataRefResult> result = new List<BaseDataRefResult>();
            KDDbType kDDbType = KDDbType.udt_inttable;
            var cardinalityV = 1;
            if (pkType == typeof(String))
            {
                kDDbType = KDDbType.udt_varchartable;
                cardinalityV = 2;
            }

            // The cardinality fragment is built once from ids.Length, including duplicates,
            // because the same full array is passed to every query.
            var strIds = StringUtils.GetSqlWithCardinality(ids.Length, "@ids", cardinalityV);
            int count = datas.Count;
            int i = 0;
            for (; i < count; i++)
            {
                var data = datas[i];
                var strSql = string.Format(@"SELECT DISTINCT {0} AS Field1,'{1}' as Field2,'{2}' as Field3 FROM {3} T1 WHERE EXISTS({4} WHERE b.FID=T1.{0}) ",
                    data.FFIELDNAME, data.FOBJECTTYPEID, data.FOBJECTTYPENAME.Replace("'", "''"), data.FTABLENAME, strIds);
                try//查询
                {
                    result.AddRange(this.ExecuteReader(ctx, strSql, -1, new SqlParam("@ids", kDDbType, ids.ToArray())));
                }
                catch (Exception ex)//DbEngineException
                {
                    if (ex is KDExceptionDatabase || ex is SqlException)
                    {
                        bool isPassed = this.CheckDataRefType(ctx, data.FTABLENAME, data.FFIELDNAME, pkType);
                        if (!isPassed)
                        {
                            Logger.Error("BOS CheckBaseDataRefInfo", string.Format("基础资料主键类型与业务对象{0}（标识：{1}）上基础资料字段{2}的数据库类型不一致，SQL：{3}",
                          data.FOBJECTTYPENAME, data.FOBJECTTYPEID, data.FFIELDNAME, strSql), ex);
                            throw new KDBusinessException("BOS CheckBaseDataRefInfo", string.Format(ResManager.LoadKDString("所选基础资料的主键类型，与“{0}（标识：{1}）”上对应的基础资料字段{2}的数据库类型不一致，请检查",
                          "0151515155404000025328", SubSystemType.BOS),
                          data.FOBJECTTYPENAME, data.FOBJECTTYPEID, data.FFIELDNAME));
                        }
                    }
                    Logger.Error("BOS CheckBaseDataRefInfo", string.Format("异常SQL：{0}", strSql), ex);
                    throw;
                }
            }
            // Distinct uses BaseDataRefResult's equality to collapse rows returned for the same id
            // by several tables.
            return result.Distinct().ToList();
        }

        /// <summary>
        /// Maps rows to results using column 0 as the id, column 1 as the form id and column 2 as
        /// the form name. A positive resultCount keeps that many rows, while -1 keeps all of them.
        /// </summary>
        private List<BaseDataRefResult> ExecuteReader(Context ctx, string sql, int resultCount, SqlParam parm = null)
        {
            List<BaseDataRefResult> result = new List<BaseDataRefResult>();
            int index = 0;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, parm))
            {
                while (reader.Read())
                {
                    // Rows beyond the cap are still read from the reader but dropped.
                    if (index < resultCount || -1 == resultCount)
                    {
                        result.Add(new BaseDataRefResult()
                        {
                            FormId = DBReaderUtils.GetValue<string>(reader, 1),
                            FormName = DBReaderUtils.GetValue<string>(reader, 2),
                            Id = DBReaderUtils.GetValue<object>(reader, 0)
                        });
                        index++;
                    }
                }
                reader.Close();
            }
            return result;
        }

        /// <summary>
        /// 检查从业务对象引用基础资料的T_XXX表与被引用的基础资料表中的字段类型，是否一致
        /// </summary>
        private bool CheckDataRefType(Context ctx, string tableName, string columnName, Type pkType)
        {
            // Reads the declared type of one column and tells whether it can hold the base data's
            // key type. Callers use it only after a failed query, to turn a type clash into a
            // readable business message.
            string sql;
            List<SqlParam> sqlParams;
            // Oracle, OpenBase and PostgreSql share the user_tab_columns query with colon
            // parameters; SQL Server reads syscolumns, systypes and sysobjects.
            if (ctx.DatabaseType == DatabaseType.Oracle || ctx.DatabaseType == DatabaseType.OpenBase || ctx.DatabaseType == DatabaseType.PostgreSql)
            {
                sql = @"/*dialect*/SELECT TABLE_NAME AS table_name,
       COLUMN_NAME AS column_name,
       DATA_TYPE AS column_datatype,
       DATA_LENGTH AS column_length,
       NVL(DATA_PRECISION,0) AS column_precision,
       NVL(DATA_SCALE,0) AS column_scale
FROM user_tab_columns
WHERE table_name = :tableName AND column_name = :columnName";
                sqlParams = new List<SqlParam>() { new SqlParam(":tableName", KDDbType.AnsiString, tableName), new SqlParam(":columnName", KDDbType.AnsiString, columnName) };
            } // Oracle
            else if (ctx.DatabaseType == DatabaseType.MS_SQL_Server)
            {
                sql = @"/*dialect*/SELECT  o.name AS table_name,
        col.name AS column_name ,
        t.name AS column_datatype ,
        col.length AS column_length ,
		ISNULL(col.prec, 0) AS column_precision ,
		ISNULL(col.scale, 0) AS column_scale
FROM    syscolumns col
        INNER JOIN systypes t ON col.xtype = t.xusertype
        INNER JOIN sysobjects o ON col.id = o.id
        LEFT JOIN syscomments comm ON col.cdefault = comm.id
WHERE   o.name = @tableName AND col.name = @columnName;";
                sqlParams = new List<SqlParam>() { new SqlParam("@tableName", KDDbType.AnsiString, tableName), new SqlParam("@columnName", KDDbType.AnsiString, columnName) };
            } // MsSql
            else
            {
                // Any other database type reports a mismatch, so a failed query there is reported
                // to the user as a type clash.
                return false;
            }

            // Starts true, so a column that cannot be found counts as matching and the caller logs
            // and rethrows the original error.
            bool typesMatch = true;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, sqlParams))
            {
                while (reader.Read())
                {
                    string fcolumnDataType = DBReaderUtils.GetValue<string>(reader, 2);
                    // String keys need a varchar, nvarchar, varchar2 or nvarchar2 column; every
                    // other key type needs bigint, int or number. Names are compared in lower
                    // case.
                    if (pkType == typeof(String))
                    {
                        switch (fcolumnDataType.ToLowerInvariant())
                        {
                            case "varchar":
                            case "nvarchar":
                            case "varchar2":
                            case "nvarchar2":
                                break;
                            default://不符合期望的类型
                                typesMatch = false;
                                break;
                        }

                    }
                    else
                    {
                        switch (fcolumnDataType.ToLowerInvariant())
                        {
                            case "bigint":
                            case "int":
                            case "number":
                                break;
                            default://不符合期望的类型
                                typesMatch = false;
                                break;
                        }
                    }
                    // The first row of an unexpected type settles the answer.
                    if (!typesMatch) break;
                }
                reader.Close();
            }
            return typesMatch;
        }
        #endregion

        #region 方案二：将数据进行先加载（逻辑改为先加载识别表，后进行数据查询）

        /// <summary>
        /// Second approach: for each distinct reference table it queries the referencing items
        /// through GetDataRefList, which also yields bill numbers. A positive resultCount is
        /// treated as one budget over all results. The list is de-duplicated and ordered by id
        /// text.
        /// </summary>
        public List<BaseDataRefResult> GetBaseDataRefList(Context ctx, string baseDataFromId, object[] ids, Type pkType, List<ObjectTypeRef> exceptItems = null, int resultCount = -1)
        {
            if (resultCount != -1 && resultCount <= 0)
                new ArgumentException("not suitable resultCount=" + resultCount);
            List<BaseDataRefResult> result = new List<BaseDataRefResult>();

            if (ids.IsEmpty()) return result;

            //获取所有需要检测的梳理表元数据
            List<BaseDataRefItem> allCheckDatas = this.GetBaseDataRefItem(ctx, baseDataFromId, exceptItems);
            if (allCheckDatas.IsEmpty()) return result;

            //须检测的表名是 元数据表名 或 带_序号 后缀 的分录表
            string[] allCheckTableNames = allCheckDatas.Select(m => m.FTABLENAME).Distinct().ToArray();
            // Every inherit path is gathered so that items whose form is inherited by another item
            // can be dropped in the filter below.
            string[] allCanUsedInheritPath = allCheckDatas.Select(m => m.FINHERITPATH).Distinct().ToArray();

            //1, 根据继承关系排除一部分被继承 允许在父类元数据中出现的检测对象
            List<BaseDataRefItem> allCheckDatasFilter = new List<BaseDataRefItem>();

            // An item is dropped when ",<its object type id>," occurs anywhere in any collected
            // path, not only at its start as in GetBaseDataRefItemInherit.
            foreach (var data in allCheckDatas)
            {
                bool inInheritPath = false;
                var strDestMetaDataId = string.Format(",{0},", data.FOBJECTTYPEID);
                foreach (var paths in allCanUsedInheritPath)
                {
                    if (paths.IndexOf(strDestMetaDataId, StringComparison.OrdinalIgnoreCase) > -1)
                    {
                        inInheritPath = true;
                        break;
                    }
                }
                if (!inInheritPath) allCheckDatasFilter.Add(data);
            }

            //2, 分批次完成检测
            result = new List<BaseDataRefResult>();
            // Tables are visited in first-seen order; with a cap of 5 and 5 results gathered,
            // later tables are skipped.
            foreach (var table in allCheckTableNames)
            {
                // With resultCount -1 this difference is negative, but the resultCount > 0 guard
                // keeps it from stopping the loop.
                int surplusResultCount = resultCount - result.Count;
                if (resultCount > 0
                    && surplusResultCount <= 0) break;

                List<BaseDataRefResult> dataTmp = new List<BaseDataRefResult>();
                // An item matches when its table equals this table or when "<its table>_" occurs
                // in this table name, so items on T_X are also run for a table name such as T_X_1.
                var detailDatas = allCheckDatasFilter.Where(m => m.FTABLENAME == table || table.IndexOf(m.FTABLENAME + "_") > -1).ToList();//可能是 FXXX 主表，也可能是 类似FXXX的明细表

                foreach (var data in detailDatas)
                {
                    surplusResultCount = resultCount - result.Count - dataTmp.Count;
                    if (resultCount > 0
                        && surplusResultCount <= 0) break;

                    // The remaining budget is passed as the per-item cap; with no cap, -1 asks
                    // GetDataRefList for every row.
                    List<BaseDataRefResult> dataTmp2 = this.GetDataRefList(ctx, baseDataFromId, data, ids, resultCount > 0 ? surplusResultCount : -1);
                    if (dataTmp2 != null && dataTmp2.Count > 0)
                    {
                        // GetDataRefList returns only ids and bill numbers, so the form id and
                        // name are filled in from the reference item here.
                        dataTmp2.ForEach(m => { m.FormId = data.FOBJECTTYPEID; m.FormName = data.FOBJECTTYPENAME; });
                        dataTmp.AddRange(dataTmp2);
                    }
                }

                if (dataTmp.Count > 0 && detailDatas.Count > 0)//必须是检测对象 且 有出现在被引用者中，才是有效的。有些检测对象可能本来就不会被引用当前被删资料
                {
                    result.AddRange(dataTmp);
                }
            }

            //3, 根据结果数量进行摘要化
            if (resultCount > 0)
            {
                // Rows are de-duplicated by id text, form id and bill number, cut to resultCount,
                // and only then ordered by id text, so the cut keeps the earliest-found rows
                // rather than the lowest ids.
                return LinqUtil.DistinctBy(result, m => new { Id = m.Id.ToString(),
                    m.FormId, m.BillNo }).Take(resultCount).OrderBy(m=>m.Id.ToString()).ToList();//去重的意义：一个单据可能出现多次引用
            }
            else
            {
                // Without a cap, the same de-duplication and ordering apply to every row.
                return LinqUtil.DistinctBy(result, m => new { Id = m.Id.ToString(),
                    m.FormId, m.BillNo }).OrderBy(m => m.Id.ToString()).ToList();//去重的意义：一个单据可能出现多次引用
            }
        }

        /// <summary>
        /// 获取单张表的引用结果
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="baseDataFromId"></param>
        /// <param name="data"></param>
        /// <param name="ids"></param>
        /// <param name="resultCount"></param>
        /// <returns></returns>
        private List<BaseDataRefResult> GetDataRefList(Context ctx, string baseDataFromId, BaseDataRefItem data, object[] ids, int resultCount)
        {
            // Returns the referencing rows of one reference item as id and bill number pairs. It
            // returns null when there is nothing to check: no ids, a self-reference, missing
            // metadata, a view or keyless head table, or no SQL that could be built.
            if (ids == null || ids.Length <= 0)
                return null;

            int intEnu_DevType_Extend = 2;
            // An extension item whose inherit path contains the checked form is treated as the
            // form referencing itself.
            if (data.FDEVTYPE == intEnu_DevType_Extend)
            {
                if (data.FINHERITPATH.Contains(string.Format(",{0},", baseDataFromId)))
                    return null;//被单据继承的字段，是引用单据本身额外加上去的，排除
            }
            else//非扩展引用其实是有问题的，比如，其他基础资料字段录入采纳甲公司的，采纳条件的字段采用乙公司的，甲的校验和修改无法控制，而乙的修改未对甲进行校验而造成脏数据
            {
                // A non-extension item that is the checked form itself is skipped.
                if (data.FOBJECTTYPEID == baseDataFromId)
                    return null;
            }

            IMetaDataService metaSerivce = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata formMetadata = null;
            // Dev types 0 and 1 load their own metadata; any other type is resolved to its base
            // object first, and its metadata is used instead.
            if (data.FDEVTYPE == 0 || data.FDEVTYPE == 1)
            {
                if (metaSerivce.IsExistMetaObjectType(ctx, data.FOBJECTTYPEID))
                {
                    formMetadata = metaSerivce.Load(ctx, data.FOBJECTTYPEID, true) as FormMetadata;
                }
            }
            else//扩展
            {
                // An empty result from GetBaseObjectId leaves the metadata null, and the item is
                // skipped.
                string baseER = GetBaseObjectId(ctx, data.FBASEOBJECTID);
                if (!string.IsNullOrWhiteSpace(baseER) && metaSerivce.IsExistMetaObjectType(ctx, baseER))
                {
                    formMetadata = metaSerivce.Load(ctx, baseER, true) as FormMetadata;
                }
            }

            if (null == formMetadata || null == formMetadata.BusinessInfo)
                return null;

            // The first entry of Entrys is used as the head entity; tables whose name starts with
            // V_ are skipped.
            Entity headEntity = formMetadata.BusinessInfo.Entrys[0];
            if (null == headEntity || ObjectUtils.IsNullOrEmptyOrWhiteSpace(headEntity.TableName) || headEntity.TableName.StartsWith("V_", StringComparison.OrdinalIgnoreCase)
                || ObjectUtils.IsNullOrEmptyOrWhiteSpace(headEntity.EntryPkFieldName)) //不需要检测的引用
                return null;

            string fieldName = string.Empty;
            // The bill-number column is taken from the bill-no field when it sits on the head
            // entity, else from the number field on the head. With neither, BuildSQL selects an
            // empty literal.
            Field billNoField = formMetadata.BusinessInfo.GetBillNoField();//找编码
            if (null != billNoField && !string.IsNullOrWhiteSpace(billNoField.FieldName) && headEntity.Fields.Where(m => m.Key == billNoField.Key).FirstOrDefault() != null)
            {
                fieldName = billNoField.FieldName;
            }
            else if (null != (billNoField = headEntity.Fields.Where(m => m.Key == formMetadata.BusinessInfo.GetForm().NumberFieldKey).FirstOrDefault()) && !string.IsNullOrWhiteSpace(billNoField.FieldName))
            {
                fieldName = billNoField.FieldName;
            }
            else
            {
                fieldName = string.Empty;
            }

            StringBuilder strB = new StringBuilder();
            int total = ids.Length;
            var chunkSize = 999;//分批拼接 SQL 
            // Ids are split into chunks of at most 999, one SELECT per chunk joined by UNION ALL;
            // 2500 ids give ceil(2500 / 999) = 3 chunks of 999, 999 and 502.
            var numLoops = (int)Math.Ceiling((double)total / chunkSize);
            bool isFirstLoop = true;
            for (var i = 0; i < numLoops; i++)
            {
                IEnumerable<object> idworkEn = ids.Skip(i * chunkSize).Take(chunkSize);
                // An empty string from BuildSQL is skipped and does not count as the first
                // statement, so no leading UNION ALL is written.
                string strSql = BuildSQL(data, formMetadata, idworkEn.ToArray(), headEntity, fieldName);
                if (!string.IsNullOrWhiteSpace(strSql))
                {
                    if (!isFirstLoop)
                    {
                        strB.AppendLine(" union all ");
                    }
                    strB.AppendLine(strSql);
                    isFirstLoop = false;
                }
            }

            if (strB.Length == 0) //不需要检测的引用
                return null;

            List<BaseDataRefResult> dataCheckResults = new List<BaseDataRefResult>();
            var remainingCount = resultCount;
            // The combined statement runs once; the caller's cap is applied while reading.
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, strB.ToString()))
            {
                while (reader.Read())
                {
                    var result = new BaseDataRefResult();
                    result.Id = DBReaderUtils.GetValue<object>(reader, 0);
                    result.BillNo = DBReaderUtils.GetValue<string>(reader, 1);
                    dataCheckResults.Add(result);
                    // A positive cap stops reading after that many rows. With -1, remainingCount never
                    // reaches zero through this branch, so all rows are read.
                    if (resultCount > -1)
                    {
                        --remainingCount;
                        if (0 == remainingCount) break;
                    }
                }
                reader.Close();
            }
            return dataCheckResults;
        }

        /// <summary>
        /// Follows fbaseobjectid links in t_meta_objecttype until it reaches a row of dev type 0 or
        /// 1, and returns that id. It returns empty when a row is missing, the link chain runs past
        /// 100 rounds, or no base row is reached.
        /// </summary>
        private string GetBaseObjectId(Context ctx, string fid)
        {
            string devType = "2";
            string oldFid = string.Empty;

            // At most 100 lookups keep a cyclic chain from looping for ever.
            for (int i = 0; i < 100; i++)
            {
                string sql = @"SELECT fdevtype,fbaseobjectid FROM t_meta_objecttype WHERE FID=@FID";
                oldFid = string.Empty;
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, new SqlParam("FID", DbType.AnsiString, fid)))
                {
                    while (reader.Read())
                    {
                        devType = reader[0].ToString();
                        // Dev type is read as text, so "0" and "1" end the walk with the current
                        // id.
                        if (devType == "0" || devType == "1")
                        {//非扩展
                            return fid;
                        }
                        oldFid = reader[1].ToString();
                        // A row that names itself as its base ends this round; the next round
                        // repeats the same lookup, so such a chain ends only when the 100 rounds
                        // run out.
                        if (string.Compare(oldFid, fid, true) == 0)
                            break;
                        fid = oldFid;
                    }
                }
                // An empty base id, or no row at all, stops the walk and yields empty.
                if (string.IsNullOrWhiteSpace(oldFid)) break;
            }
            // Reached both after an empty link and after the round limit.
            return string.Empty;
        }

        /// <summary>
        /// 查询序号：总是主表（包括扩展主表），表关系配置可能支持到标识关系的配置，但是在梳理表中均被解析为字段关系（parent字段为'',child字段为'序号'）
        /// </summary>
        /// <param name="data"></param>
        /// <param name="formMetadata"></param>
        /// <param name="ids"></param>
        /// <param name="headEntity"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        private string BuildSQL(BaseDataRefItem data, FormMetadata formMetadata, object[] ids, Entity headEntity, string fieldName)
        {
            //主子单据关系，找出包含数据的最近的子表
            var childEntity = formMetadata.BusinessInfo.Entrys.FirstOrDefault(m => string.Compare(m.TableName, data.FTABLENAME, true) == 0
                || (null != m.SplitTables && m.SplitTables.Count > 0 && m.SplitTables.Select(n => n.Suffix).Contains(data.FTABLENAME.Replace(m.TableName + "_", ""))));
            // The entity is the one whose table equals the reference table, or whose split-table
            // suffix matches after stripping "<its table>_"; with none found the method returns
            // empty.
            if (childEntity != null)
            {
                StringBuilder strBuilder = new StringBuilder(3000);
                // Every id is quoted and escaped here whatever the key type, so numeric key
                // columns are compared with string literals.
                string idstr0 = string.Format(@" in ('{0}')", string.Join(@"','", ids.Select(m => Convert.ToString(m).Replace("'", "''"))));
                string parentTableName = string.Empty; string parentPK = string.Empty;
                //将诸如select fBillHeadId from T_SAL_ORDERFIN left join T_SAL_SCORDERFIN on T_SAL_ORDERFIN.FBILLNO=T_SAL_SCORDERFIN.FROUTEBILL 类似的链接关系，翻译为 与检测条件有关的数据的FXXX表的select语句
                while (null != childEntity as SubEntryEntity)//数据的所在表来自SubEntryEntity
                {
                    // Each pass handles one sub-entry level and moves to its parent entity until
                    // the parent is the head entity or a level has no parent.
                    SubEntryEntity subEntity = childEntity as SubEntryEntity;
                    if (subEntity.ParentEntity == null || String.IsNullOrWhiteSpace(subEntity.ParentEntityKey))
                    {
                        break;
                    }
                    //包含数据的最近的子表
                    if (string.Compare(subEntity.TableName, data.FTABLENAME, true) == 0)
                    {//第一次
                        // At the level holding the referencing column, a derived table LEAF keeps
                        // the parent entry key and the field for matching ids, and the parent key
                        // is recorded for the next join.
                        strBuilder.AppendFormat("(SELECT {0}, {1} FROM {2} WHERE {1} {3})LEAF ", subEntity.ParentEntity.EntryPkFieldName, data.FFIELDNAME, data.FTABLENAME, idstr0);
                        parentTableName = "LEAF"; parentPK = subEntity.ParentEntity.EntryPkFieldName;
                    }
                    else
                    {
                        // When the reference sits in a split table of this sub-entry, LEAF reads
                        // the split table and is joined back to the sub-entry's own table on its
                        // entry key.
                        if (subEntity.SplitTables != null && subEntity.SplitTables.Count > 0 && subEntity.SplitTables.Select(m => m.Suffix).Contains(data.FTABLENAME.Replace(subEntity.TableName + "_", "")))
                        {
                            strBuilder.AppendFormat("(SELECT {0}, {1} FROM {2} WHERE {1} {3})LEAF ", subEntity.EntryPkFieldName, data.FFIELDNAME, data.FTABLENAME, idstr0);
                            strBuilder.AppendFormat(@" LEFT JOIN {0} ON {0}.{1}=LEAF.{1}", subEntity.TableName, subEntity.EntryPkFieldName);
                            parentTableName = subEntity.TableName; parentPK = subEntity.ParentEntity.EntryPkFieldName;
                        }
                        else
                        {
                            // Higher levels are joined to the previously recorded table and key,
                            // moving one level up each pass.
                            strBuilder.AppendFormat(" LEFT JOIN {0} ON {0}.{1}={2}.{3}", subEntity.TableName, subEntity.EntryPkFieldName, parentTableName, parentPK);
                            parentTableName = subEntity.TableName; parentPK = subEntity.ParentEntity.EntryPkFieldName;
                        }
                    }

                    //找到最外层
                    if (string.Compare(subEntity.ParentEntityKey, headEntity.Key, true) == 0)
                    {
                        break;
                    }
                    else
                    {
                        childEntity = subEntity.ParentEntity;
                    }
                }

                // With no entity and no text there is no query for this reference, and the item is
                // skipped.
                if (null == childEntity && strBuilder.Length == 0)//不需要检测的引用//可能表被取消了没解析到或字段配置了公式但是却指向了基础资料（属于错误配置）
                {
                    return string.Empty;
                }
                else if (null != childEntity && strBuilder.Length > 0)
                {
                    // The chain is closed by joining the head table on its entry key against the
                    // last recorded parent column.
                    strBuilder.AppendFormat(@" LEFT JOIN {0} ON {0}.{1}={2}.{3}", headEntity.TableName, headEntity.EntryPkFieldName, parentTableName, parentPK);
                    // The SELECT goes in front last because only now is the head table known; it
                    // returns the LEAF field and the head bill number, or '' when there is none.
                    strBuilder.Insert(0, string.Format("SELECT DISTINCT LEAF.{0},{1} FROM ", data.FFIELDNAME, string.IsNullOrWhiteSpace(fieldName) ? "''" : string.Format("{0}.{1}", headEntity.TableName, fieldName)));
                }
                else if (null != childEntity && strBuilder.Length == 0)
                {
                    // Reached when the matched entity is not a sub-entry with a parent. A
                    // reference on the head table is queried directly.
                    if (string.Compare(headEntity.TableName, data.FTABLENAME, true) == 0)
                    {
                        strBuilder.AppendFormat("SELECT DISTINCT {0},{1} FROM {2} WHERE {0}{3}", data.FFIELDNAME, string.IsNullOrWhiteSpace(fieldName) ? "''" : string.Format("{0}.{1}", headEntity.TableName, fieldName), data.FTABLENAME, idstr0);
                    }
                    else
                    {
                        // A reference on an ordinary entry table is wrapped as LEAF and joined to
                        // the head on the head's entry key, assumed present in the entry table
                        // under the same name.
                        var idstr = string.Format("(SELECT {0}, {1} FROM {2} WHERE {1} {3})LEAF ", headEntity.EntryPkFieldName, data.FFIELDNAME, data.FTABLENAME, idstr0);
                        strBuilder.AppendFormat("SELECT DISTINCT LEAF.{0},{1} FROM {2} LEFT JOIN {3} ON LEAF.{4}={3}.{4}",
                            data.FFIELDNAME, string.IsNullOrWhiteSpace(fieldName) ? "''" : string.Format("{0}.{1}", headEntity.TableName, fieldName), idstr,
                            headEntity.TableName, headEntity.EntryPkFieldName);
                    }
                }
                return strBuilder.ToString();
            }
            else//否则可能表被取消了没有解析到
            {
                return string.Empty;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Lists the tables and columns that reference a base-data form, with the referencing
        /// form's id, dev type, inherit path, base object and localized name. Excepted references
        /// are removed from a copy. An empty list is returned as null.
        /// </summary>
        public List<BaseDataRefItem> GetBaseDataRefItem(Context ctx, string baseDataFromId,
            List<ObjectTypeRef> exceptItems = null)
        {
            IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();

            // The key includes the form's metadata version, so changed metadata misses the cache
            // and reloads the references.
            string KEY = string.Format("CacheBaseDataRefItem_{0}_{1}", metaDataService.GetFormMetaDataVerion(ctx, baseDataFromId), baseDataFromId);
            var cacheVal = CacheUtil.GetCache(ctx.DBId, GetType().FullName, KEY);
            List<BaseDataRefItem> listReference = cacheVal as List<BaseDataRefItem>;
            if (listReference == null)
            {
                // Joining KSQL_USERCOLUMNS keeps only references whose table and column exist.
                // Names are upper-cased to match that view, and object types of model type 1400
                // are left out.
                string sql = @"SELECT v.*  FROM KSQL_USERCOLUMNS u
                    join 
                    (SELECT FOBJECTTYPEID,FDEVTYPE,FINHERITPATH,UPPER(FTABLENAME) AS FTABLENAME,UPPER(FFIELDNAME) AS FFIELDNAME,FBASEOBJECTID AS FBASEOBJECTID,T_META_OBJECTTYPE_L.FNAME AS FOBJECTTYPENAME  FROM T_META_OBJECTTYPEREF 
                    INNER JOIN T_META_OBJECTTYPE ON T_META_OBJECTTYPEREF.FOBJECTTYPEID=T_META_OBJECTTYPE.FID AND T_META_OBJECTTYPE.FMODELTYPEID!=1400
                    LEFT JOIN T_META_OBJECTTYPE_L ON T_META_OBJECTTYPEREF.FOBJECTTYPEID=T_META_OBJECTTYPE_L.FID AND FLOCALEID=@FLOCALEID
                    WHERE  FREFOBJECTTYPEID=@FREFOBJECTTYPEID ) v 
                    on u.KSQL_COL_TABNAME = v.FTABLENAME AND u.KSQL_COL_NAME =v.FFIELDNAME";
                List<SqlParam> sqlParams = new List<SqlParam>();
                sqlParams.Add(new SqlParam("@FREFOBJECTTYPEID", KDDbType.AnsiString, baseDataFromId));
                sqlParams.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID));

                listReference = new List<BaseDataRefItem>();
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, sqlParams))
                {
                    while (reader.Read())
                    {
                        string tableName = ObjectUtils.Object2String(reader[3]);
                        string fieldName = ObjectUtils.Object2String(reader[4]);
                        // Rows without a table or column name are dropped, since no SQL can be
                        // built for them.
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(tableName) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(fieldName))
                        {
                            listReference.Add(new BaseDataRefItem()
                            {
                                FOBJECTTYPEID = ObjectUtils.Object2String(reader[0]),
                                FDEVTYPE = ObjectUtils.Object2Int(reader[1]),
                                FINHERITPATH = ObjectUtils.Object2String(reader[2]),
                                FTABLENAME = tableName,
                                FFIELDNAME = fieldName,
                                FBASEOBJECTID = ObjectUtils.Object2String(reader[5]),
                                FOBJECTTYPENAME = ObjectUtils.Object2String(reader[6])//将引用单据的名称取出
                            });
                        }
                    }
                }
                // The list is cached even when empty. Excepted items are removed below from a
                // copy, so the cached list stays whole for later callers.
                CacheUtil.SetCache(ctx.DBId, GetType().FullName, KEY, listReference);
            }
            // An empty list, cached or new, is reported as null, even when no exceptions were
            // asked for.
            if (listReference.Count == 0)
            {
                return null;
            }

            if (exceptItems.IsEmpty())
                return listReference;

            // Removal works on a copy, so the cached list is not changed by any caller's
            // exceptions.
            listReference = new List<BaseDataRefItem>(listReference);

            bool isException = false;
            //符合条件的都删除
            const int extend = 2;
            foreach (ObjectTypeRef item in exceptItems)
            {
                for (int i = listReference.Count - 1; i >= 0; i--)
                {
                    BaseDataRefItem reference = listReference[i];
                    // With an object type id, an item is excepted when that form is the
                    // reference's own form or starts its extension inherit path. The table, column
                    // and referenced form must also match, all without case. Item "X" matches an
                    // extension reference whose path is ",X,Y,".
                    if (!item.ObjectTypeId.IsEmpty())
                    {
                        isException = (string.Compare(reference.FOBJECTTYPEID, item.ObjectTypeId, true) == 0
                            || (reference.FDEVTYPE == extend && reference.FINHERITPATH.StartsWith(string.Format(",{0},", item.ObjectTypeId), StringComparison.OrdinalIgnoreCase)))
                            && string.Compare(baseDataFromId, item.RefObjectTypeId, true) == 0
                            && string.Compare(reference.FTABLENAME, item.TableName, true) == 0
                            && string.Compare(reference.FFIELDNAME, item.FieldName, true) == 0;
                    }
                    else
                    {
                        // Without an object type id, any reference on the given table and column
                        // of the checked form is excepted, whatever form holds it.
                        isException = string.Compare(baseDataFromId, item.RefObjectTypeId, true) == 0
                            && string.Compare(reference.FTABLENAME, item.TableName, true) == 0
                            && string.Compare(reference.FFIELDNAME, item.FieldName, true) == 0;
                    }
                    if (isException)
                    {
                        listReference.RemoveAt(i);
                    }
                }
            }
            return listReference;
        }

        /// <summary>
        /// Returns the base-data policy of a form as the numeric text of Enu_BaseDataPolicyType, as
        /// read from the form's META_BaseDataType record.
        /// </summary>
        public string GetBaseDataPolicyType(Context ctx, string formId)
        {
            IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();
            // The policy record is read through the view service's cache, keyed by the form id.
            AbstractBusinessMetadata metaData = metaDataService.Load(ctx, "META_BaseDataType", true);
            FormMetadata formMetadata = metaData as FormMetadata;

            IViewService viewService = ServiceHelper.GetService<IViewService>();
            DynamicObject dataObject = viewService.LoadFromCache(ctx, new object[] { formId }, formMetadata.BusinessInfo.GetDynamicObjectType()).FirstOrDefault();

            // Used when the form has no policy record or the type has no FStrategyType field.
            string value = Convert.ToInt32(BOSEnums.Enu_BaseDataPolicyType.DistinguishOrg).ToString("D");  //默认为组织分离
            if (dataObject != null)
            {
                Field field = formMetadata.BusinessInfo.GetField("FStrategyType");
                if (field != null)
                {
                    // The stored value is used as a string; a value of another type becomes null
                    // through the as cast.
                    value = field.DynamicProperty.GetValue(dataObject) as String;
                }
            }
            return value;
        }

        /// <summary>
        /// Reads the base-data type name in the current user's locale; TOP 1 picks one row if the
        /// table holds several.
        /// </summary>
        public string GetBaseDataTypeName(Context ctx, string formId)
        {
            string sql = @"SELECT TOP 1 FName FROM t_meta_basedatatype_L WHERE FBaseDataTypeID=@FBaseDataTypeID and FLocaleID=@FLocaleID";

            // 指定查询语言
            return DBUtils.ExecuteScalar<string>(ctx, sql, string.Empty, new SqlParam("FBaseDataTypeID", KDDbType.AnsiString, formId)
                , new SqlParam("FLocaleID", KDDbType.Int32, ctx.UserLocale.LCID));
        }
        #endregion
    }
}

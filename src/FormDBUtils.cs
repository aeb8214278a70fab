/*
 * Reads and updates the model-type metadata tables and keeps the caches that mirror them in step.
 * Saving metadata goes through the FMAINVERSION updates, which write a version into the table and
 * push the same text to MetaVersionAsyncCache. It also goes through UpdateObjectTypeCache, which
 * evicts the object, its ancestors, its descendants and its referrers from the metadata cache.
 * Lookup definitions are served from a "Lookup."+id cache entry that is used only while its stored
 * version equals the form's current metadata version. Several readers return open IDataReader
 * objects that the caller must dispose. The rest manage multi-approval result-table columns, map
 * fields to DataTable column types and build metadata change-log inserts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Cache;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Util;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Core.Meta;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 此类中所使用的ObjectType指代的是数据库中的模型类型表
    /// </summary>
    public class FormDBUtils
    {
        /// <summary>
        /// 移除缓存
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="ids">缓存标识集合</param>
        internal static void RemoveObjectCache(Context ctx, string[] ids)
        {
            // A null or empty array returns at once, so callers can pass the result of a query
            // that matched nothing.
            if (ids == null || ids.Length == 0)
            {
                return;
            }
            // Any exception from getting the cache manager or removing entries is swallowed, so
            // cache eviction never aborts the caller's save or query.
            try
            {
                // The metadata cache manager is taken per context; a null manager means there is
                // nothing to evict.
                IKCacheManager iCacheManager = KCacheManagerFactory.Instance.GetMetadataCacheManager(ctx);
                if (iCacheManager != null)
                {
                    // Zero-length ids are dropped before removal; they appear when an inherit path
                    // such as ",A,B," is split, which yields "", "A", "B", "".
                    iCacheManager.Remove(ids.Where(p => p.Length > 0).ToList());
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 清除子类中对该元数据的缓存标记
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formid"></param>
        public static void RemoveSubClassMetaDataCache(Context ctx, string formid)
        {
            //清除子类中对该元数据的缓存标记
            string sql = string.Format("select FID from {0} where FInheritPath like @InheritPath", "T_META_OBJECTTYPE");
            // The id is wrapped in commas, so "%,A,%" matches the path ",X,A,Y," but not ",AB,"; a
            // row is found only where the id sits between two commas in FInheritPath.
            SqlParam[] param = new SqlParam[] { new SqlParam("@InheritPath", KDDbType.String, "%," + formid + ",%") };
            // Select is deferred, and the FID projection is built when ToArray runs on the next
            // line.
            var list = DBUtils.ExecuteEnumerable(ctx, sql, CommandType.Text, param).Select(p => DBReaderUtils.GetValue<string>(p, "FID"));

            RemoveObjectCache(ctx, list.ToArray());
        }
        /// <summary>
        /// Evicts in four steps: self and ancestors named in InheritPath, descendants found by the
        /// inherit-path LIKE query, objects listed in T_META_OBJECTTYPEREF as referring to this id,
        /// and finally the id itself.
        /// </summary>
        public static void UpdateObjectTypeCache(Context ctx, AbstractBusinessMetadata metadata)
        {
            // A null InheritPath skips ancestor eviction; the object's own entry is still cleared
            // by the last call below.
            if (metadata.InheritPath != null)
            {
                // Splitting on ',' leaves empty pieces at the ends of the path, and
                // RemoveObjectCache filters those out.
                RemoveObjectCache(ctx, metadata.InheritPath.Split(','));//清除自己和父类中的缓存标记
            }
            RemoveSubClassMetaDataCache(ctx, metadata.Id);

            //清除所以引用它的对象
            string sql = "SELECT FOBJECTTYPEID FROM T_META_OBJECTTYPEREF WHERE FREFOBJECTTYPEID=@FREFOBJECTTYPEID";
            // Only rows whose FREFOBJECTTYPEID equals metadata.Id are read, so only direct
            // referrers are evicted, not referrers of referrers.
            SqlParam[] param = new SqlParam[] { new SqlParam("@FREFOBJECTTYPEID", System.Data.DbType.AnsiString, metadata.Id) };
            var referrerIds = DBUtils.ExecuteEnumerable(ctx, sql, CommandType.Text, param).Select(p => DBReaderUtils.GetValue<string>(p, "FOBJECTTYPEID"));

            RemoveObjectCache(ctx, referrerIds.ToArray());
            // Removing metadata.Id separately covers the case where InheritPath is null or does
            // not contain the id.
            RemoveObjectCache(ctx, new string[] { metadata.Id });

        }
        /// <summary>
        /// 清除所有元数据的缓存
        /// </summary>
        /// <param name="ctx"></param>
        public static void UpdateAllObjectTypeCache(Context ctx)
        {
            // Reads every row of T_META_OBJECTTYPE with no filter, so the number of ids evicted
            // grows with the table.
            string sql = string.Format("SELECT FID FROM {0} ", "T_META_OBJECTTYPE");
            var list = DBUtils.ExecuteEnumerable(ctx, sql).Select(p => DBReaderUtils.GetValue<string>(p, "FID"));

            RemoveObjectCache(ctx, list.ToArray());
        }

        /// <summary>
        /// 私有缓存Key格式：
        /// 模型类型Id_版本
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formId"></param>
        /// <returns></returns>
        public static string GetFormCacheKey(Context ctx, string formId, int modelTypeId = 0)
        {
            // The tenant area key is prefixed to the shared model-type key. For area key "A1" the
            // result is "A1_" followed by GetModelTypeCacheKey(formId, modelTypeId), so equal
            // forms in different areas get different keys.
            return $"{ctx.GetAreaCacheKey()}_{GetModelTypeCacheKey(formId, modelTypeId)}";
        }

        /// <summary>
        /// 公共缓存Key格式：
        /// 模型类型Id_版本  (不同租户的缓存Key一样)
        /// </summary>
        /// <param name="formId"></param>
        /// <returns></returns>
        internal static string GetModelTypeCacheKey(string formId, int modelTypeId = 0)
        {
            // Delegates to DomainModel, so the key built here matches the format used by the
            // metadata layer for the same form and model type.
            return Kingdee.BOS.Core.Metadata.ElementMetadata.DomainModel.GetModelTypeCacheKey(formId, modelTypeId);
        }

        /// <summary>
        /// Picks the table by model type: 780, 790 and 770 each look in their own rule or process
        /// table, and any other value, including 0, looks in T_META_OBJECTTYPE.
        /// </summary>
        internal static bool IsExistMetaObjectType(Context ctx, string formId, int modelTypeId)
        {
            var sql = "";
            switch (modelTypeId)
            {
                case 780: // 转换规则-回写规则模型类型
                    sql = string.Format(" select fid from {0} where fid = @FormId ", "T_BF_WRITEBACKRULE");
                    break;
                case 790: // 转换规则-单据转换规则模型类型
                    sql = string.Format(" select fid from {0} where fid = @FormId ", "T_META_CONVERTRULE");
                    break;
                case 770: // 单据流单元模型类型
                    sql = string.Format(" select fid from {0} where fid = @FormId ", "T_BF_PROCDEF");
                    break;
                default:
                    sql = "select FID from T_META_OBJECTTYPE " + "WHERE FID=@FormID ";
                    break;
            }
            // One parameter is built for whichever query the switch chose.
            SqlParam p = new SqlParam("@FormID", System.Data.DbType.AnsiString, formId);
            Boolean re = false;
            using (IDataReader RE = DBUtils.ExecuteReader(ctx, sql, p))
            {
                // Existence means at least one row came back; only the first Read is needed.
                if (RE.Read())
                {
                    re = true;
                }
                RE.Close();
            }
            return re;
        }
        internal static bool IsExistsMetaObjectRef(Context ctx, string formId)
        {
            // "top 1 1" stops at the first row that references formId, so the answer costs at most
            // one row.
            string sql = "select top 1 1 from T_META_OBJECTTYPEREF where FREFOBJECTTYPEID = @FREFOBJECTTYPEID";
            bool re = false;
            SqlParam p = new SqlParam("@FREFOBJECTTYPEID", KDDbType.String, formId);
            using (IDataReader RE = DBUtils.ExecuteReader(ctx, sql, p))
            {
                if (RE.Read())
                {
                    re = true;
                }
                RE.Close();
            }
            return re;
        }
        /// <summary>
        /// True when at least one row has FBaseObjectID equal to id; the loop breaks after the
        /// first row, so it acts as a single Read.
        /// </summary>
        internal static Boolean IsExistSubClass(Context ctx, string id) //子类存在
        {
            Boolean result = false;
            using (IDataReader rd = GetSubClassInfo(id, ctx))
            {
                while (rd.Read())
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Unlike the three-argument overload, this goes through GetMetaObjectType, which compares
        /// ids case-insensitively on Oracle, Cache and Dameng and ignores model type.
        /// </summary>
        internal static Boolean IsExistMetaObjectType(Context ctx, string id) //该模板是否存在
        {
            Boolean result = false;
            using (IDataReader rd = GetMetaObjectType(id, ctx))
            {
                while (rd.Read())
                {
                    result = true;
                    break;
                }
            }
            return result;
        }
        internal static Boolean IsExistLayoutView(Context ctx, string id)//视图存储格式 是否存在
        {
            Boolean result = false;
            // The table is checked first, so a database without T_META_OBJECTTYPEVIEW reports
            // false instead of failing the query.
            if (DBUtils.IsExistTable(ctx, "T_META_OBJECTTYPEVIEW"))
            {
                using (IDataReader rd = GetLayoutViewByID(id, ctx))
                {
                    while (rd.Read())
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Returns an open reader over FMAINVERSION that the caller must dispose. A null, empty or
        /// whitespace tableName falls back to T_META_OBJECTTYPE.
        /// </summary>
        internal static IDataReader GetFormTypeVersion(string formId, Context ctx, string tableName = "")
        {
            string resultTableName = "T_META_OBJECTTYPE";
            if (!string.IsNullOrWhiteSpace(tableName))
            {
                resultTableName = tableName;
            }
            string sql = "select FMAINVERSION from " + resultTableName + " WHERE FID=@FormID ";
            return DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FormID", System.Data.DbType.AnsiString, formId));
        }
        /// <summary>
        /// Uses model type 0 and T_META_OBJECTTYPE, and lets the four-argument overload stamp the
        /// current time as the version.
        /// </summary>
        public static void UpdateFormTypeVersion(IEnumerable<string> formids, Context ctx)
        {
            UpdateFormTypeVersion(formids, ctx, 0, "T_META_OBJECTTYPE");
        }
        /// <summary>
        /// Writes the given version to every listed id and then publishes the same number, as text,
        /// to the version cache for modelTypeId.
        /// </summary>
        public static void UpdateFormTypeVersion(IEnumerable<string> formids, long version, Context ctx, int modelTypeId, string tableName = "T_META_OBJECTTYPE")
        {
            // Null or empty ids are ignored; if none remain, neither the table nor the version
            // cache is touched.
            if (formids.Where(p => !StringUtils.IsEmpty(p)).Count() == 0)
            {
                return;
            }
            // Ids are inlined into the IN list with each single quote doubled, so ["A", "B'C"]
            // becomes in('A','B''C'). The version is a long, so it is written as plain digits.
            string sqlVersion = string.Format(
                @"update {0} set FMAINVERSION= {1} where FID in('{2}')",
                tableName,
                version,
                String.Join("','", formids.Where(p => !StringUtils.IsEmpty(p)).Select(p => p.Replace("'", "''"))));

            DBUtils.Execute(ctx, sqlVersion);

            MetaVersionAsyncCache metaRemote = new MetaVersionAsyncCache();
            // The cache receives the same version value just written to the table, so version
            // lookups agree with FMAINVERSION.
            metaRemote.UpdateMetaVersion(ctx, formids.ToArray(), modelTypeId, version.ToString());
        }
        public static void UpdateFormTypeVersion(IEnumerable<string> formids, Context ctx, int modelTypeId, string tableName = "T_META_OBJECTTYPE")
        {
            if (formids.Where(p => !StringUtils.IsEmpty(p)).Count() == 0)
            {
                return;
            }
            // The local clock's tick count, in 100-nanosecond units since year 1, becomes the new
            // version, so a later save normally gets a larger number than an earlier one.
            DateTime now = DateTime.Now;
            long ticks = now.Ticks;
            string sqlVersion = string.Format(
                @"update {0} set FMAINVERSION= {1} where FID in('{2}')",
                tableName,
                ticks,
                String.Join("','", formids.Where(p => !StringUtils.IsEmpty(p)).Select(p => p.Replace("'", "''"))));

            DBUtils.Execute(ctx, sqlVersion);

            MetaVersionAsyncCache metaRemote = new MetaVersionAsyncCache();
            // ticks.ToString() is the same number written to FMAINVERSION, so the table and the
            // cache hold matching versions.
            metaRemote.UpdateMetaVersion(ctx, formids.ToArray(), modelTypeId, ticks.ToString());
        }
        /// <summary>
        /// Reads the cached version from the "MetaVersionCacheKey" cache for the given area, using
        /// the shared key from GetModelTypeCacheKey, so the result depends on the cache and not on
        /// the table.
        /// </summary>
        public static string GetFormTypeVersion(string areaCacheKey, string formId, int modelTypeId = 0)
        {
            string key = GetModelTypeCacheKey(formId, modelTypeId);
            IKCacheManager cacheManager = KCacheManagerFactory.Instance.GetCacheManager("MetaVersionCacheKey", areaCacheKey);
            return ObjectUtils.Object2String(cacheManager.Get<string>(key));
        }
        /// <summary>
        /// Stamps one version on the base object and on every row whose inherit path contains it,
        /// then pushes that version for the whole set to the version cache.
        /// </summary>
        internal static void UpdateFormTypeVersion(string baseObjectId, long version, Context ctx, int modelTypeId = 0, string tableName = "T_META_OBJECTTYPE")
        {
            // The base row is matched by FID, and descendants by the same comma-wrapped LIKE
            // pattern used elsewhere, so a base with three descendants yields four ids.
            string sql = string.Format("select fid from {0} where (finheritpath like @InheritPath) or (fid = @BaseObjectId)", tableName);
            List<SqlParam> queryParams = new List<SqlParam>();
            queryParams.Add(new SqlParam("@InheritPath", KDDbType.String, "%," + baseObjectId + ",%"));
            queryParams.Add(new SqlParam("@BaseObjectId", KDDbType.String, baseObjectId));
            List<string> formids = new List<string>();
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, sql, queryParams))
            {
                while (dr.Read())
                {
                    // Convert.ToString turns a DBNull FID into an empty string instead of
                    // throwing.
                    string fid = Convert.ToString(dr.GetValue(0));
                    formids.Add(fid);
                }
            }
            string strVersion = version.ToString();
            // Each id gets its own parameterised UPDATE, so N matched rows mean N round trips.
            formids.ForEach(fid =>
            {
                string sqlVersion = string.Format(
                    @"UPDATE {0} SET FMAINVERSION=@FMAINVERSION WHERE FID=@FID", tableName);

                List<SqlParam> parameters = new List<SqlParam>();
                // The version is stored as ANSI text, the same string later sent to the cache.
                parameters.Add(new SqlParam("@FMAINVERSION", KDDbType.AnsiString, strVersion));
                parameters.Add(new SqlParam("@FID", KDDbType.AnsiString, fid));
                DBUtils.Execute(ctx, sqlVersion, parameters);
            }
            );
            MetaVersionAsyncCache metaRemote = new MetaVersionAsyncCache();
            // The cache update runs even when the query matched nothing, in which case it receives
            // an empty id array.
            metaRemote.UpdateMetaVersion(ctx, formids.ToArray(), modelTypeId, strVersion);
        }

        /// <summary>
        /// Evicts formId from three data-entity caches, each built on the dynamic type of a form
        /// loaded through MetaDataService. Any failure, such as a form that does not load, is
        /// swallowed and skips the evictions after it.
        /// </summary>
        internal static void RemoveObjectTypeDataCache(Context ctx, string formId)
        {
            try
            {
                // Each cache manager is disposed right after its single primary-key removal.
                using (DataEntityCacheManager dataEntityManager = new DataEntityCacheManager(ctx, ((FormMetadata)new MetaDataService().Load(ctx, "BOS_ObjectTypeSelect", true)).BusinessInfo.GetDynamicObjectType()))
                {
                    dataEntityManager.RemoveCacheByPrimaryKey(formId);
                }
                using (DataEntityCacheManager dataEntityManager = new DataEntityCacheManager(ctx, ((FormMetadata)new MetaDataService().Load(ctx, "META_NeedTypeBillSelect", true)).BusinessInfo.GetDynamicObjectType()))
                {
                    dataEntityManager.RemoveCacheByPrimaryKey(formId);
                }
                using (DataEntityCacheManager dataEntityManager = new DataEntityCacheManager(ctx, ((FormMetadata)new MetaDataService().Load(ctx, "BOS_PublishedObjectTypeSelect", true)).BusinessInfo.GetDynamicObjectType()))
                {
                    dataEntityManager.RemoveCacheByPrimaryKey(formId);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// 获取基础资料对象
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="ids">基础资料标识集合</param>
        /// <returns></returns>
        internal static Dictionary<string, LookUpObject> GetLookUpObjects(Context ctx, List<string> ids)
        {
            // Cache hits are served first, and one query then loads all the misses; the returned
            // dictionary is keyed by lookup id.
            Dictionary<String, LookUpObject> result = new Dictionary<string, LookUpObject>();
            if (ids == null || ids.Count == 0)
            {
                return result;
            }
            // The HashSet collapses repeated ids, so an id listed twice is queried and built once.
            HashSet<string> needLoadIds = new HashSet<string>();
            foreach (var id in ids)
            {
                // A null result covers a missing entry, an unreadable entry and an entry whose
                // version no longer matches the form.
                LookUpObject obj = GetLookUpObjectFromCache(ctx, id);
                if (obj == null)
                {
                    needLoadIds.Add(id);
                }
                else
                {
                    result[id] = obj;
                }
            }
            // When every id was a valid cache hit, no SQL is run.
            if (needLoadIds.Count == 0)
            {
                return result;
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT  lookups.fid as flookupobjectid, lookups.fformid, lookups.ftablename, lookups.fpkfieldname,lookups.fpkfieldtype ,lookups.fmasteridfieldname,")
                .AppendLine("       lookups.fnumberfieldname,lookups.fnamefieldname,lookups.fnameislocale,lookups.forgfieldname,")
              .AppendLine("      objecttype.FMainVerSion, lookups.furl,forms.fname,forms.FLocaleID,bdType.FStrategyType,lookups.FControllerClass,otp.FPermissionControl");
            sb.AppendLine(" FROM ").Append("T_META_LOOKUPCLASS").Append(" lookups ").AppendLine(String.Format(" INNER JOIN {0} objecttype ON objecttype.fid=lookups.fformid ", "T_META_OBJECTTYPE")).AppendLine(" LEFT JOIN ").Append("T_META_OBJECTTYPE_L").Append(" forms on lookups.fformid = forms.fid ").AppendLine(" LEFT JOIN ").Append("T_META_BASEDATATYPE").Append(" bdType on lookups.fformid = bdType.FBaseDataTypeId").AppendLine(" LEFT JOIN ").Append("t_SEC_ObjectTypePermission").Append(" otp on otp.FObjectTypeId=lookups.fformid ");

            List<SqlParam> parameters = new List<SqlParam>();
            // The WHERE clause depends on the miss count: one id is bound as @FID, 2 to 50 ids are
            // inlined into an IN list, and more than 50 go through a structured table parameter.
            if (needLoadIds.Count == 1)
            {
                sb.AppendLine(" WHERE lookups.FID =@FID");
                SqlParam para = new SqlParam("@FID", KDDbType.AnsiString, needLoadIds.First());
                parameters.Add(para);
            }
            else if (needLoadIds.Count <= 50)
            {
                // Single quotes are doubled and null ids pass through unchanged; the misses "X"
                // and "Y'Z" give IN ('X','Y''Z').
                string requiredIds = string.Join("','", needLoadIds.Select(p => p == null ? p : p.Replace("'", "''")));
                sb.AppendFormat(" WHERE lookups.FID IN ('{0}')", requiredIds);
            }
            else
            {
                // The generated fragment is aliased b with an FID column, which the EXISTS clause
                // joins to lookups.FID.
                string sqlTable = StringUtils.GetSqlWithCardinality(needLoadIds.Count, "@FID", 2, false);
                sb.AppendLine(string.Format(" WHERE exists ( {0}  where lookups.FID = b.FID)", sqlTable));
                SqlParam p = new SqlParam("@FID", KDDbType.Structured, needLoadIds.ToArray());
                parameters.Add(p);
            }

            // The language table is joined without a locale filter, so a lookup with names in two
            // locales returns two rows, and the loop merges them.
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, sb.ToString(), parameters))
            {
                while (dr.Read())
                {
                    string id = DBReaderUtils.GetString(dr, "flookupobjectid");
                    // A second or later row for an id already built only adds its locale's caption
                    // to the existing object.
                    if (result.ContainsKey(id))
                    {
                        var lookup = result[id];
                        // A row with no language match has a null FLocaleID and adds no caption.
                        if (dr["FLocaleID"] != null && dr["FLocaleID"] != DBNull.Value)
                        {
                            // Rows (L1, 2052, "物料") and (L1, 1033, "Material") end as one object
                            // whose Caption holds both locales.
                            lookup.Caption[DBReaderUtils.GetInt(dr, "FLocaleID")] = DBReaderUtils.GetString(dr, "FName");
                        }
                    }
                    else
                    {
                        LookUpObject tmpLookupObject = new LookUpObject();
                        tmpLookupObject.Id = id;
                        // FMainVerSion comes from the form's T_META_OBJECTTYPE row;
                        // GetLookUpObjectFromCache later compares it with the form's current
                        // version to decide whether the cached copy is still usable.
                        tmpLookupObject.Version = DBReaderUtils.GetString(dr, "FMainVerSion");
                        tmpLookupObject.FormId = DBReaderUtils.GetString(dr, "FFormID");
                        tmpLookupObject.TableName = DBReaderUtils.GetString(dr, "FTableName");
                        tmpLookupObject.PkFieldName = DBReaderUtils.GetString(dr, "FPkFieldName");
                        tmpLookupObject.PkFieldType = (EnumPkFieldType)DBReaderUtils.GetInt(dr, "FPkFieldType");
                        tmpLookupObject.NumberFieldName = DBReaderUtils.GetString(dr, "FNumberFieldName");
                        tmpLookupObject.NameFieldName = DBReaderUtils.GetString(dr, "FNameFieldName");
                        tmpLookupObject.NameFieldIsLocale = DBReaderUtils.GetInt(dr, "FNameIsLocale");
                        tmpLookupObject.OrgFieldName = DBReaderUtils.GetString(dr, "FOrgFieldName");
                        if (dr["FLocaleID"] != null && dr["FLocaleID"] != DBNull.Value)
                        {
                            // The first row seeds Caption with its locale, or with an empty
                            // LocaleValue when the row has no language entry, so later rows can
                            // always add to it.
                            tmpLookupObject.Caption = new LocaleValue(DBReaderUtils.GetString(dr, "FName"), DBReaderUtils.GetInt(dr, "FLocaleID"));
                        }
                        else
                        {
                            tmpLookupObject.Caption = new LocaleValue();
                        }
                        tmpLookupObject.ControllerClass = DBReaderUtils.GetString(dr, "FControllerClass");
                        tmpLookupObject.MasterIdFieldName = DBReaderUtils.GetString(dr, "FMasterIdFieldName");
                        // An empty FPermissionControl becomes 0; any other text is parsed with
                        // int.Parse.
                        tmpLookupObject.PermissionControl = StringUtils.IsEmpty(DBReaderUtils.GetString(dr, "FPermissionControl")) ? 0 : int.Parse(DBReaderUtils.GetString(dr, "FPermissionControl"));
                        // The left join to T_META_BASEDATATYPE gives DBNull for forms with no row
                        // there, and those get NO_STRATEGY.
                        if (dr["FStrategyType"] is DBNull)
                        {
                            tmpLookupObject.StrategyType = Enu_BaseDataStrategyType.NO_STRATEGY;
                        }
                        else
                        {
                            tmpLookupObject.StrategyType = (Enu_BaseDataStrategyType)DBReaderUtils.GetInt(dr, "FStrategyType");
                        }
                        result.Add(id, tmpLookupObject);
                        // The object is put into the cache when its first row is read.
                        SetLookUpObjectToCache(ctx, id, tmpLookupObject);
                    }
                }
                dr.Close();
            }
            return result;
        }

        /// <summary>
        /// A cached entry is returned only when the form's current metadata version, read with
        /// model type 400, equals the Version stored on the entry; otherwise null forces a reload
        /// from the database.
        /// </summary>
        private static LookUpObject GetLookUpObjectFromCache(Context ctx, string Id)
        {
            IKCacheManager iCacheManager = KCacheManagerFactory.Instance.GetMetadataCacheManager(ctx);
            // Without a cache manager every id counts as a miss and is loaded from the database.
            if (iCacheManager == null)
            {
                return null;
            }
            LookUpObject obj = null;
            try
            {
                // Entries are stored under "Lookup." plus the id; an entry of another type gives
                // null through the as cast.
                obj = iCacheManager.Get("Lookup." + Id) as LookUpObject;
            }
            catch
            {
                // Any error while reading the cache is treated as a miss.
                obj = null;
            }
            if (obj != null)
            {
                MetadataXmlReader xmlReader = new MetadataXmlReader(ctx);
                string metaVersion = xmlReader.GetFormMetaDataVerion(obj.FormId, 400);
                // string.Equals compares ordinally, so the versions must match exactly, and two
                // null versions also count as a match.
                if (string.Equals(metaVersion, obj.Version))
                {
                    return obj;
                }
            }
            return null;
        }
        /// <summary>
        /// 将基础资料对象保存到缓存中
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="Id"></param>
        /// <param name="obj"></param>
        private static void SetLookUpObjectToCache(Context ctx, string Id, LookUpObject obj)
        {
            IKCacheManager iCacheManager = KCacheManagerFactory.Instance.GetMetadataCacheManager(ctx);
            if (iCacheManager == null)
            {
                return;
            }
            // Entries live for three hours; the version check on read can reject them sooner.
            iCacheManager.Put("Lookup." + Id, obj, new TimeSpan(3, 0, 0), null);
        }

        /// <summary>
        /// 获取基础资料查询字段
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="ids">基础资料标识集合</param>
        /// <returns></returns>
        internal static Dictionary<String, String> GetLookUpFieldConfig(Context ctx, List<string> ids)
        {
            // Builds a map from form id to its comma-joined search field keys, taking only
            // parameters marked fVisibleInSearch=1.
            Dictionary<String, String> result = new Dictionary<string, string>();
            if (ids == null || ids.Count == 0)
            {
                return result;
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("SELECT p.fformid,s.ffieldkey ");
            sb.AppendLine(" FROM ").Append("T_BAS_BillGlobalParameter").Append(" p ").AppendLine(String.Format(" INNER JOIN {0} s ON s.fid=p.fid ", "T_BAS_BillGlobalParamSearch"));
            // This method always uses the structured table parameter, whatever the number of ids.
            string sqlTable = StringUtils.GetSqlWithCardinality(ids.Count, "@FID", 2, false);
            sb.AppendLine(string.Format(" WHERE s.fVisibleInSearch=1 and exists ({0} where p.fformid = b.FID)", sqlTable));
            // Distinct removes duplicate ids before they are bound to the table parameter.
            SqlParam p = new SqlParam("@FID", KDDbType.Structured, ids.Distinct().ToArray());
            // fid holds the form of the group being built, and fieldKeys holds its keys so far; ""
            // means no group has started yet.
            string fid = "";
            string fieldKeys = "";
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, sb.ToString(), p))
            {
                while (dr.Read())
                {
                    string formid = DBReaderUtils.GetString(dr, "fformid");
                    string ffieldkey = DBReaderUtils.GetString(dr, "ffieldkey");
                    // Consecutive rows with the same form id, compared case-insensitively, are
                    // joined. Rows (F1,a),(F1,b),(F2,c) give F1:"a,b" and F2:"c".
                    if (String.Compare(fid, formid, true) == 0)
                    {
                        fieldKeys = fieldKeys + "," + ffieldkey;
                    }
                    else
                    {
                        // A change of form id stores the finished group; a later group for an id
                        // already in the map is dropped by ContainsKey.
                        if (fid != "" && !result.ContainsKey(fid))
                        {
                            result.Add(fid, fieldKeys);
                        }
                        fieldKeys = ffieldkey;
                        fid = formid;
                    }
                }
                dr.Close();
            }
            // The last group is stored after the loop, since no later row triggers it.
            if (fid != "" && !result.ContainsKey(fid))
            {
                result.Add(fid, fieldKeys);
            }
            return result;
        }

        /// <summary>
        /// 获取基础资料对象集合
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="oFilter">元数据查询过滤条件</param>
        /// <returns></returns>
        internal static List<Kingdee.BOS.Core.Metadata.LookUpObject> GetLookupObjects(Context ctx, LookUpObjectFilter oFilter)
        {
            // Three SQL shapes are chosen by BaseDataType: 1 reads assistant data, 2 reads flex
            // values, and anything else reads T_META_LOOKUPCLASS. All three return the same column
            // names, so one read loop serves them.
            List<Kingdee.BOS.Core.Metadata.LookUpObject> result = new List<Kingdee.BOS.Core.Metadata.LookUpObject>();
            StringBuilder sb = new StringBuilder();
            if (oFilter == null)
            {
                // A null filter becomes an empty one, so the query has no extra condition.
                oFilter = new LookUpObjectFilter() { IsAssistData = false, Filter = "" };
            }
            //辅助资料类型
            if (oFilter.BaseDataType == 1)
            {
                // The table, key and name columns are fixed literals here, so every returned row
                // points at the entry table. The user's LCID is inlined into the language and
                // subsystem joins.
                sb.AppendLine(" select lookups.fid,'BOS_ASSISTANTDATA_SELECT' as fformid,'T_BAS_ASSISTANTDATAENTRY' as ftablename,")
                    .AppendLine(" 'FEntryId' as fpkfieldname,'FNumber' as fnumberfieldname,'' as forgfieldname,")
                    .AppendLine(" 2 as fpkfieldtype, 1 as FNameIsLocale, ").Append(" 'FDataValue' as fnamefieldname,")
                    .AppendLine(" lang.fname,lookups.FSubSystemId as fsubsysid,")
                    .AppendLine(" subsys.fname as fsubsysname ")
                    .AppendLine(" from ").Append("T_BAS_ASSISTANTDATA").Append(" lookups ")
                    .AppendLine(" Left JOIN ").Append("T_BAS_ASSISTANTDATA_L").Append(" lang on lookups.fid=lang.fid and lang.FLocaleId=").Append(ctx.UserLocale.LCID)
                    .AppendLine(" Left join ").Append("T_META_SUBSYSTEM_L").Append(" subsys on lookups.FSubSystemId = subsys.fid  ")
                    .AppendLine("  AND subsys.FLocaleId=").Append(ctx.UserLocale.LCID);
            }
            //弹性域资料类型
            else if (oFilter.BaseDataType == 2)
            {
                // Same column shape as the branch above, with empty subsystem columns because this
                // source has none.
                sb.AppendLine(" select lookups.fid,'BOS_FLEXVALUE_SELECT' as fformid,'T_BAS_FLEXVALUESENTRY' as ftablename,")
                    .AppendLine(" 'FEntryId' as fpkfieldname,'FNumber' as fnumberfieldname,'' as forgfieldname,")
                    .AppendLine(" 8 as fpkfieldtype, 1 as FNameIsLocale, ").Append(" 'FName' as fnamefieldname,")
                    .AppendLine(" lang.fname,'' as fsubsysid,")
                    .AppendLine(" '' as fsubsysname ")
                    .AppendLine(" from ").Append("T_BAS_FLEXVALUES").Append(" lookups ")
                    .AppendLine(" Left JOIN ").Append("T_BAS_FLEXVALUES_L").Append(" lang on lookups.fid=lang.fid and lang.FLocaleId=").Append(ctx.UserLocale.LCID);
            }
            //其它
            else
            {
                // Reads the real table and field names from T_META_LOOKUPCLASS and takes names and
                // subsystems in the user's locale through left joins, so missing translations give
                // null names but keep the row.
                sb.AppendLine(" select lookups.fid, lookups.fformid, lookups.ftablename, lookups.fpkfieldname, lookups.fpkfieldtype,")
                    .AppendLine(" lookups.FNameIsLocale,lookups.fnumberfieldname,lookups.fnamefieldname,lookups.forgfieldname,")
                    .AppendLine(" lookups.furl,formslang.fname,forms.fsubsysid,")
                    .AppendLine(" subsys.fname as fsubsysname")
                    .AppendLine(" from ").Append("T_META_LOOKUPCLASS").Append(" lookups")
                    .AppendLine(String.Format(" inner join {0} forms on forms.fid = lookups.fformid", "T_META_OBJECTTYPE"))
                    .AppendLine(String.Format(" Left join {0} formslang on formslang.fid = forms.fid  ", "T_META_OBJECTTYPE_L"))
                    .AppendLine(" AND formslang.FLocaleId=").Append(ctx.UserLocale.LCID)
                    .AppendLine(" Left join ").Append("T_META_SUBSYSTEM_L").Append(" subsys on forms.fsubsysid = subsys.fid  ")
                    .AppendLine(" AND subsys.FLocaleId=").Append(ctx.UserLocale.LCID);
            }
            // "where 1=1" lets the optional filter be appended as "and ..." in every branch.
            sb.AppendLine(" where 1=1 ");
            if (!string.IsNullOrEmpty(oFilter.Filter))
            {
                // Filter is SQL text added as given and may refer to the aliases above, such as
                // lookups.
                sb.AppendLine(" and " + oFilter.Filter);
            }
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, sb.ToString()))
            {
                while (dr.Read())
                {
                    // Each row becomes a LookUpObjectEx, which also carries Name and subsystem
                    // data, and is added to the base-typed list.
                    LookUpObjectEx tmpLookupObjectEx = new LookUpObjectEx();
                    tmpLookupObjectEx.FormId = DBReaderUtils.GetString(dr, "fformid");
                    tmpLookupObjectEx.Id = DBReaderUtils.GetString(dr, "fid");
                    tmpLookupObjectEx.NameFieldIsLocale = DBReaderUtils.GetInt(dr, "FNameIsLocale");
                    tmpLookupObjectEx.NameFieldName = DBReaderUtils.GetString(dr, "fnamefieldname");
                    tmpLookupObjectEx.NumberFieldName = DBReaderUtils.GetString(dr, "fnumberfieldname");
                    tmpLookupObjectEx.OrgFieldName = DBReaderUtils.GetString(dr, "forgfieldname");
                    tmpLookupObjectEx.PkFieldName = DBReaderUtils.GetString(dr, "fpkfieldname");
                    tmpLookupObjectEx.PkFieldType = (EnumPkFieldType)DBReaderUtils.GetInt(dr, "fpkfieldtype");
                    tmpLookupObjectEx.TableName = DBReaderUtils.GetString(dr, "ftablename");
                    tmpLookupObjectEx.Name = DBReaderUtils.GetString(dr, "fname");
                    tmpLookupObjectEx.SubSysId = DBReaderUtils.GetString(dr, "fsubsysid");
                    tmpLookupObjectEx.SubSysName = DBReaderUtils.GetString(dr, "fsubsysname");
                    result.Add(tmpLookupObjectEx);
                }
                dr.Close();
            }
            return result;
        }

        /// <summary>
        /// 获取模型类型
        /// </summary>
        /// <param name="formId"></param>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public static IDataReader GetFormType(string formId, Context ctx, out List<string> notExistColumns)
        {
            // notExistColumns is handed back as a new empty list.
            string sql = "";
            notExistColumns = new List<string>();

            DBService DBServicem = new DBService();

            // Returns an open reader over the model-type row; the caller reads the columns by name
            // and must dispose the reader.
            sql = "select fModelTypeid,FDevType,FBaseObjectID,FVersion,FMainVersion,FInheritPath,FSUPPLIERNAME,FPASSWORD,FPackageId,FID from T_META_OBJECTTYPE " + "WHERE FID=@FormID ";
            return DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FormID", System.Data.DbType.AnsiString, formId));
        }

        internal static IDataReader GetMetaObjectType(string formId, Context ctx)
        {
            string sql = string.Empty;
            // On Oracle, Cache and Dameng both sides are upper-cased, so "bd_x" matches "BD_X";
            // other databases use plain equality under their own collation rules.
            if (ctx.DatabaseType == DatabaseType.Oracle || ctx.DatabaseType == DatabaseType.Cache || ctx.DatabaseType == DatabaseType.Dameng)
            {
                sql = "select FID from T_META_OBJECTTYPE WHERE upper(FID)=upper(@FormID) ";
            }
            else
            {
                sql = "select FID from T_META_OBJECTTYPE WHERE FID=@FormID ";
            }
            return DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FormID", KDDbType.AnsiString, formId));
        }
        internal static IDataReader GetNotePrintExtendObject(string formId, Context ctx)
        {
            // Returns an open reader over the print-extension rows for the form; the caller
            // disposes it.
            string sql = "select FPKID, FLOCALEID, FStatus,FDisabled from T_META_NOTEPRINTEXTEND WHERE FID=@FormID ";
            return DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FormID", System.Data.DbType.AnsiString, formId));
        }
        internal static IDataReader GetLayoutViewByID(string layoutViewID, Context ctx)
        {
            // Returns an open reader over the view row; IsExistLayoutView only checks that a row
            // exists.
            string sql = "select FVERSION,FMainVersion, FBASEOBJECTID, FDEPENDENCYOBJECTID, FPACKAGEID from T_META_OBJECTTYPEVIEW WHERE FID=@FID ";
            return DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FId", System.Data.DbType.AnsiString, layoutViewID));
        }

        internal static IDataReader GetSubClassInfo(string formId, Context ctx)
        {
            StringBuilder sbSql = new StringBuilder();
            // Direct children are rows whose FBaseObjectID equals formId; the left join to the
            // language table gives one row per child per locale, and a child with no name still
            // appears once.
            sbSql.AppendLine(string.Format(" select t1.fid ,t2.FLocaleId,t2.fname from {0} t1 ", "T_META_OBJECTTYPE"));
            sbSql.AppendLine(string.Format(" left outer join {0} t2 on t1.fid=t2.fid ", "T_META_OBJECTTYPE_L"));
            sbSql.AppendLine(" where t1.fbaseobjectid=@FormID");
            return DBUtils.ExecuteReader(ctx, sbSql.ToString(), new SqlParam("@FormID", System.Data.DbType.AnsiString, formId));
        }

        /// <summary>
        /// Same query as GetSubClassInfo, but materialised as a DynamicObjectCollection, so no
        /// reader has to be disposed.
        /// </summary>
        internal static DynamicObjectCollection GetSubOjbects(string formId, Context ctx)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendLine(string.Format(" select t1.fid ,t2.FLocaleId,t2.fname from {0} t1 ", "T_META_OBJECTTYPE"));
            sbSql.AppendLine(string.Format(" left outer join {0} t2 on t1.fid=t2.fid ", "T_META_OBJECTTYPE_L"));
            sbSql.AppendLine(" where t1.fbaseobjectid=@FormID");
            SqlParam para = new SqlParam("@FormID", System.Data.DbType.AnsiString, formId);
            return DBUtils.ExecuteDynamicObject(ctx, sbSql.ToString(), null, null, CommandType.Text, para);
        }

        /// <summary>
        /// 获取所有扩展当前单据的Id
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formid"></param>
        /// <returns></returns>
        public static string[] GetExtendFormIds(Context ctx, string formid)
        {
            string sql = string.Format("select FID from {0} where FInheritPath like @InheritPath and FDevType=2",
                "T_META_OBJECTTYPE");
            // Uses the comma-wrapped LIKE pattern, so it finds descendants at any depth and keeps
            // only those with FDevType 2.
            SqlParam[] param = new SqlParam[] { new SqlParam("@InheritPath", KDDbType.String, "%," + formid + ",%") };
            var list = DBUtils.ExecuteEnumerable(ctx, sql, CommandType.Text, param).Select(p => DBReaderUtils.GetValue<string>(p, "FID"));
            return list.ToArray();
        }

        internal static IDataReader GetRefMetaObject(Context ctx, string formId)
        {
            StringBuilder sbSql = new StringBuilder();
            // DISTINCT removes repeats when one object refers to formId through several reference
            // rows. The WHERE on t3 discards rows with no reference, so only referrers are
            // returned.
            sbSql.AppendLine(string.Format(" select distinct t1.fid ,t2.FLocaleId,t2.fname from {0} t1 ", "T_META_OBJECTTYPE"));
            sbSql.AppendLine(string.Format(" left outer join {0} t2 on t1.fid=t2.fid ", "T_META_OBJECTTYPE_L"));
            sbSql.AppendLine(string.Format(" left outer join {0} t3 on t1.fid = t3.fobjecttypeid ", "T_META_OBJECTTYPEREF"));
            sbSql.AppendLine(" where t3.frefobjecttypeid=@FormID");
            return DBUtils.ExecuteReader(ctx, sbSql.ToString(), new SqlParam("@FormID", System.Data.DbType.AnsiString, formId));
        }

        internal static DynamicObjectCollection ListBaseDataDelException(Context ctx, string formId)

        {
            // Lists referencing objects that are not FDevType 2, with the referring table and
            // field, and excludes reference rows whose table or field name is a single space. The
            // name comes from the user's locale through a left join.
            string sql = string.Format( @"SELECT R.FOBJECTTYPEID, R.FTABLENAME, R.FFIELDNAME, OL.FNAME AS FOBJECTNAME FROM T_META_OBJECTTYPEREF R
  INNER JOIN T_META_OBJECTTYPE O ON R.FOBJECTTYPEID = O.FID AND O.FDEVTYPE <> 2
  LEFT JOIN T_META_OBJECTTYPE_L OL ON R.FOBJECTTYPEID = OL.FID AND OL.FLOCALEID = {0}
WHERE R.FREFOBJECTTYPEID = @FormID AND R.FTABLENAME <> ' ' AND R.FFIELDNAME <> ' '", ctx.UserLocale.LCID);
            return DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, new SqlParam("@FormID", KDDbType.AnsiString, formId));
        }

        internal static DynamicObjectCollection ListBaseDataReference(Context ctx, string formId)
        {
            // Unlike ListBaseDataDelException, this keeps every dev type and uses an inner join on
            // the language table, so a referrer with no name in the user's locale is left out.
            string sql = string.Format( 
@"SELECT DISTINCT R.FOBJECTTYPEID, L.FNAME, T.FDEVTYPE, T.FINHERITPATH, T.FBASEOBJECTID
FROM T_META_OBJECTTYPEREF R
INNER JOIN T_META_OBJECTTYPE T ON R.FOBJECTTYPEID = T.FID
INNER JOIN T_META_OBJECTTYPE_L L ON T.FID = L.FID AND L.FLOCALEID ={0}
WHERE R.FREFOBJECTTYPEID = @FormID", ctx.UserLocale.LCID);
            return DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, new SqlParam("@FormID", KDDbType.AnsiString, formId));
        }

        /// <summary>
        /// 计算密码
        /// </summary>
        /// <param name="xml">字符串</param>
        /// <param name="localpsw">经过Base64转换的密码</param>
        /// <returns></returns>
        internal static byte[] ComputePassword(string xml, byte[] localpsw)
        {
            // Hashes the UTF-8 bytes of xml followed by the bytes of localpsw with MD5 and returns
            // the 16-byte digest. For xml "ab" and a 3-byte localpsw, a 5-byte buffer is hashed.
            byte[] toBeComputeInt = null;
            byte[] toBeComputeFinal = null;
            toBeComputeInt = System.Text.Encoding.UTF8.GetBytes(xml);
            // The buffer holds the xml bytes first and the localpsw bytes right after them, so the
            // order of the two inputs changes the digest.
            toBeComputeFinal = new byte[toBeComputeInt.Length + localpsw.Length];
            toBeComputeInt.CopyTo(toBeComputeFinal, 0);
            localpsw.CopyTo(toBeComputeFinal, toBeComputeInt.Length);
            //计算
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                toBeComputeFinal = md5.ComputeHash(toBeComputeFinal);
            }
            return toBeComputeFinal;
        }

        /// <summary>
        /// Returns a comma-joined list of field keys taken from the configured contacts fields, or
        /// "" when the service returns null.
        /// </summary>
        internal static string GetCloudContactsBaseField(Context ctx, string MetaDataId)
        {
            SystemParameterService parameterService = new SystemParameterService();
            string[] contactsField = parameterService.GetCloudContactsBaseField(ctx, MetaDataId);
            if (contactsField != null)
            {
                //结构是：字段Key,控件名
                string[] result = contactsField.Select(x => x.Split(',')[0]).ToArray();
                return string.Join(",", result);
            }
            return "";
        }

        #region 多人审批表辅助方法
        /// <summary>
        /// 指定多人审批结果表是否存在
        /// </summary>
        /// <param name="ctx">数据库上下文</param>
        /// <param name="multiApprovalTableName">多人审批结果表名</param>
        /// <returns>指定多人审批结果表是否存在</returns>
        public static bool IsExistsMultiApprovalTable(Context ctx, string multiApprovalTableName)
        {
            // Looks the name up in the KSQL_USERTABLES catalog view, and the table exists only
            // when the scalar comes back as exactly 1.
            SqlParam[] para = new SqlParam[] { new SqlParam("@TableName", KDDbType.String, multiApprovalTableName) };
            int count = DBUtils.ExecuteScalar<int>(ctx, "SELECT 1 FROM KSQL_USERTABLES WHERE KSQL_TABNAME = @TableName", 0, para);
            return count == 1;
        }

        /// <summary>
        /// 指定多人审批结果表是否已经存在审批参与人的列
        /// </summary>
        /// <param name="ctx">数据库上下文</param>
        /// <param name="multiApprovalTableName">多人审批结果表名</param>
        /// <returns>指定多人审批结果表是否已经存在审批参与人的列</returns>
        public static bool ExistMultiApprovalReveiverColumn(Context ctx, string multiApprovalTableName)
        {
            SqlParam[] para = new SqlParam[] { new SqlParam("@TableName", KDDbType.String, multiApprovalTableName) };
            // Checks KSQL_USERCOLUMNS for the table and the FRECEIVERNAMES column; any scalar
            // other than 1 means the column is absent.
            int count = DBUtils.ExecuteScalar<int>(ctx, "SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME = @TableName AND KSQL_COL_NAME = 'FRECEIVERNAMES'", 0, para);
            return count == 1;
        }

        /// <summary>
        /// 指定多人审批结果表是否已经存在流程实例的列
        /// </summary>
        /// <param name="ctx">数据库上下文</param>
        /// <param name="multiApprovalTableName">多人审批结果表名</param>
        /// <returns>指定多人审批结果表是否已经存在流程实例</returns>
        public static bool ExistMultiApprovalASCProcInstStateColumn(Context ctx, string multiApprovalTableName)
        {
            SqlParam[] para = new SqlParam[] { new SqlParam("@TableName", KDDbType.String, multiApprovalTableName) };
            // Same catalog check as above, for the FASCPROCINSTSTATE column.
            int count = DBUtils.ExecuteScalar<int>(ctx, "SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME = @TableName AND KSQL_COL_NAME = 'FASCPROCINSTSTATE'", 0, para);
            return count == 1;
        }

        /// <summary>
        /// 为指定的多人审批表创建一个审批参与人，存储审批参与人名字的列
        /// </summary>
        /// <param name="ctx">数据库上下文</param>
        /// <param name="multiApprovalTableName">多人审批结果表名</param>
        public static void CreateMultiApprovalReceiver(Context ctx, string multiApprovalTableName)
        {
            SqlParam[] para = new SqlParam[] { new SqlParam("@TableName", KDDbType.String, multiApprovalTableName) };
            int count = DBUtils.ExecuteScalar<int>(ctx, "SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME = @TableName AND KSQL_COL_NAME = 'FRECEIVERNAMES'", 0, para);
            // The column is added only when the catalog lacks it, so calling this again does
            // nothing.
            if (count != 1)
            {
                // The table name is placed into the DDL text as given, and the new column is
                // NVARCHAR(510).
                string ddl = $"ALTER TABLE {multiApprovalTableName} ADD FRECEIVERNAMES NVARCHAR(510)";
                DBUtils.Execute(ctx, ddl);
            }
        }

        /// <summary>
        /// 为指定的多人审批表调整列属性
        /// </summary>
        /// <param name="ctx">数据库上下文</param>
        /// <param name="multiApprovalTableName">多人审批结果表名</param>
        public static void AlterMultiApprovalReceiver(Context ctx, string multiApprovalTableName)
        {
            SqlParam[] para = new SqlParam[] { new SqlParam("@TableName", KDDbType.String, multiApprovalTableName) };
            // 1020 is twice 510, the byte length of NVARCHAR(510) at two bytes per character; an
            // existing column that reports less is widened, and one already at that size is left
            // alone.
            int count = DBUtils.ExecuteScalar<int>(ctx, "SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME = @TableName AND KSQL_COL_NAME = 'FRECEIVERNAMES' AND  DATA_LENGTH < 1020", 0, para);
            if (count == 1)
            {
                // Calls the p_AlterColumn procedure with the table, the column, the new type, the
                // nullability text and two further literal arguments.
                string ddl = $"EXEC p_AlterColumn '{multiApprovalTableName}', 'FRECEIVERNAMES', 'NVARCHAR(510)', 'NULL', '0100', '' ";
                DBUtils.Execute(ctx, ddl);
            }
        }

        /// <summary>
        /// 为指定的多人审批表创建一个流程实例状态的列
        /// </summary>
        /// <param name="ctx">数据库上下文</param>
        /// <param name="multiApprovalTableName">多人审批结果表名</param>
        public static void CreateMultiApprovalASCProcInstState(Context ctx, string multiApprovalTableName)
        {
            SqlParam[] para = new SqlParam[] { new SqlParam("@TableName", KDDbType.String, multiApprovalTableName) };
            int count = DBUtils.ExecuteScalar<int>(ctx, "SELECT 1 FROM KSQL_USERCOLUMNS WHERE KSQL_COL_TABNAME = @TableName AND KSQL_COL_NAME = 'FASCPROCINSTSTATE'", 0, para);
            // The INT column is added only when the catalog lacks it, so calling this again does
            // nothing.
            if (count != 1)
            {
                string ddl = $"ALTER TABLE {multiApprovalTableName} ADD FASCPROCINSTSTATE INT";
                DBUtils.Execute(ctx, ddl);
            }
        }

        #endregion

        /// <summary>
        /// Lookup fields take their type from the referenced object's key type: INT gives int,
        /// String gives string and any other kind gives long, while a lookup field with no object
        /// gives string. Other fields map by FieldType code, and codes not listed give string.
        /// </summary>
        public static System.Type GetDatatableFieldType(Field field)
        {
            if (field is ILookUpField)
            {
                LookUpObject obj = (field as ILookUpField).LookUpObject;
                if (obj != null)
                {
                    switch (obj.PkFieldType)
                    {
                        case EnumPkFieldType.INT:
                            return typeof(int);
                        case EnumPkFieldType.String:
                            return typeof(string);
                        default:
                            return typeof(long);
                    }
                }
                return typeof(string);
            }
            // Only the listed codes map to non-string types; the long list of string cases returns
            // the same as the default below.
            switch (field.FieldType)
            {
                case 34:
                    return typeof(byte[]);

                case 36:
                    return typeof(Guid);

                case 56:
                    return typeof(int);

                case 61:
                    return typeof(DateTime);

                case 127:
                    return typeof(long);

                case 48:
                case 49:
                case 50:
                case 51:
                case 52:
                case 53:
                case 54:
                case 55:
                case 57:
                case 58:
                case 59:
                case 60:
                case 62:
                case 99:
                case 104:
                case 105:
                case 107:
                case 108:
                case 122:
                case 165:
                case 166:
                case 173:
                case 174:
                case 175:
                case 189:
                case 231:
                case 239:
                case 240:
                case 241:
                    return typeof(string);

                case 106:
                    return typeof(Decimal);
            }
            return typeof(string);
        }
        /// <summary>
        /// Maps the SQL storage type to a DataTable column type; any storage type not listed
        /// becomes string.
        /// </summary>
        public static System.Type GetDatatableFieldType(SqlStorageType storageType)
        {
            switch (storageType)
            {
                case SqlStorageType.SqlByteArray:
                    return typeof(byte[]);

                case SqlStorageType.SqlUniqueIdentifier:
                    return typeof(Guid);

                case SqlStorageType.SqlInt:
                    return typeof(int);

                case SqlStorageType.SqlDateTime:
                    return typeof(DateTime);

                case SqlStorageType.SqlBigInt:
                    return typeof(long);

                case SqlStorageType.SqlDecimal:
                    return typeof(Decimal);
            }
            return typeof(string);
        }

        /// <summary>
        /// 判断模型类型是否存在
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="fid"></param>
        /// <returns></returns>
        public static bool ExistsObjectType(Context ctx, string fid)
        {
            // True only when the scalar read is exactly 1, meaning a row with this FID was found.
            string cmdText = "SELECT 1 FROM T_META_OBJECTTYPE WHERE FID=@FID";
            int count = DBUtils.ExecuteScalar<int>(ctx, cmdText, 0, new SqlParam("@FID", KDDbType.AnsiString, fid));
            return count == 1;
        }

        #region 元数据修改日志记录相关
        /// <summary>
        /// Each obsolete overload fills a MetadataLogParam, with string.Empty for anything the
        /// caller did not pass, and forwards it. Because EditType is set to string.Empty, the
        /// forwarded call returns null at its EditType check.
        /// </summary>
        [Obsolete("请改用 GetMetadataLogInsertSql(Context ctx, App.Core.Meta.MetadataLogParam logParam) 方法")]
        public static List<SqlObject> GetMetadataLogInsertSql(Context ctx, string objectId, string type, string versionXml)
        {
            MetadataLogParam logParam = new MetadataLogParam();
            logParam.ObjectId = objectId;
            // A type that does not parse leaves metadataType at 0, so "12" gives 12 and "x" gives
            // 0.
            Int32.TryParse(type, out int metadataType);
            logParam.MetadataType = metadataType;
            logParam.SourceXml = string.Empty;
            logParam.VersionXml = versionXml;
            logParam.FullVersionXml = string.Empty;
            logParam.Remark = string.Empty;
            logParam.EditType = string.Empty;
            return GetMetadataLogInsertSql(ctx, logParam);
        }
        [Obsolete("请改用 GetMetadataLogInsertSql(Context ctx, App.Core.Meta.MetadataLogParam logParam) 方法")]
        public static List<SqlObject> GetMetadataLogInsertSql(Context ctx, string objectId, string type, string versionXml, string fullVersionXml, string remark)
        {
            MetadataLogParam logParam = new MetadataLogParam();
            logParam.ObjectId = objectId;
            Int32.TryParse(type, out int metadataType);
            logParam.MetadataType = metadataType;
            logParam.SourceXml = string.Empty;
            logParam.VersionXml = versionXml;
            logParam.FullVersionXml = fullVersionXml;
            logParam.Remark = remark;
            logParam.EditType = string.Empty;
            return GetMetadataLogInsertSql(ctx, logParam);
        }
        [Obsolete("请改用 GetMetadataLogInsertSql(Context ctx, App.Core.Meta.MetadataLogParam logParam) 方法")]
        public static List<SqlObject> GetMetadataLogInsertSql(Context ctx, string objectId, string type, string sourceXml, string versionXml)
        {
            MetadataLogParam logParam = new MetadataLogParam();
            logParam.ObjectId = objectId;
            Int32.TryParse(type, out int metadataType);
            logParam.MetadataType = metadataType;
            logParam.SourceXml = sourceXml;
            logParam.VersionXml = versionXml;
            logParam.FullVersionXml = string.Empty;
            logParam.Remark = string.Empty;
            logParam.EditType = string.Empty;
            return GetMetadataLogInsertSql(ctx, logParam);
        }
        [Obsolete("请改用 GetMetadataLogInsertSql(Context ctx, App.Core.Meta.MetadataLogParam logParam) 方法")]
        public static List<SqlObject> GetMetadataLogInsertSql(Context ctx,
            string objectId, string type, string sourceXml, string versionXml, string fullVersionXml, string remark)
        {
            MetadataLogParam logParam = new MetadataLogParam();
            logParam.ObjectId = objectId;
            Int32.TryParse(type, out int metadataType);
            logParam.MetadataType = metadataType;
            logParam.SourceXml = sourceXml;
            logParam.VersionXml = versionXml;
            logParam.FullVersionXml = fullVersionXml;
            logParam.Remark = remark;
            logParam.EditType = string.Empty;
            return GetMetadataLogInsertSql(ctx, logParam);
        }
        [Obsolete("请改用 GetMetadataLogInsertSql(Context ctx, App.Core.Meta.MetadataLogParam logParam) 方法")]
        public static List<SqlObject> GetMetadataLogInsertSql(Context ctx, 
            string objectId, string type, string sourceXml, string versionXml, 
            string fullVersionXml, Dictionary<int, string> dicSourceLang, Dictionary<int, string> dicVersionLang)
        {
            // The language dictionaries are passed through unchanged; the forwarded method keeps
            // only the locales whose XML changed.
            MetadataLogParam logParam = new MetadataLogParam();
            logParam.ObjectId = objectId;
            Int32.TryParse(type, out int metadataType);
            logParam.MetadataType = metadataType;
            logParam.SourceXml = sourceXml;
            logParam.VersionXml = versionXml;
            logParam.FullVersionXml = fullVersionXml;
            logParam.SourceLangXmls = dicSourceLang;
            logParam.VersionLangXmls = dicVersionLang;
            logParam.Remark = string.Empty;
            logParam.EditType = string.Empty;
            return GetMetadataLogInsertSql(ctx, logParam);
        }
        [Obsolete("请改用 GetMetadataLogInsertSql(Context ctx, App.Core.Meta.MetadataLogParam logParam) 方法")]
        public static List<SqlObject> GetMetadataLogInsertSql(Context ctx,
            string objectId, string type, string sourceXml, string versionXml,
            string fullVersionXml, string remark, Dictionary<int, string> dicSourceLang, Dictionary<int, string> dicVersionLang)
        {
            MetadataLogParam logParam = new MetadataLogParam();
            logParam.ObjectId = objectId;
            Int32.TryParse(type, out int metadataType);
            logParam.MetadataType = metadataType;
            logParam.SourceXml = sourceXml;
            logParam.VersionXml = versionXml;
            logParam.FullVersionXml = fullVersionXml;
            logParam.SourceLangXmls = dicSourceLang;
            logParam.VersionLangXmls = dicVersionLang;
            logParam.Remark = remark;
            logParam.EditType = string.Empty;
            return GetMetadataLogInsertSql(ctx, logParam);
        }

        /// <summary>
        /// 获取元数据修改日志记录sql语句和参数
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="logParam">元数据修改日志参数</param>
        /// <returns></returns>
        public static List<SqlObject> GetMetadataLogInsertSql(Context ctx, MetadataLogParam logParam)
        {
            //参数检查
            CheckMetadataLogParam(logParam);
            // An empty or whitespace EditType returns null before anything else is compared, so no
            // log SQL is built.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(logParam.EditType))
            {
                return null;
            }
            //根据修改前、修改后的多语言xml
            //只将修改后的xml中当前语言与之前不一样的放入字典中，为了减少写入日志记录，记录日志的多语言xml中只保留当前修改的语言。
            Dictionary<int, string> dicVersionLang = new Dictionary<int, string>();
            // Keeps only locales whose new XML is missing from the source or differs from it by
            // EqualXmlString. Source {2052:A,1033:B} and version {2052:A2,1033:B} leave only 2052.
            if (logParam.VersionLangXmls != null && logParam.VersionLangXmls.Count > 0)
            {
                foreach (KeyValuePair<int, string> kv in logParam.VersionLangXmls)
                {
                    if (logParam.SourceLangXmls == null || !logParam.SourceLangXmls.ContainsKey(kv.Key) || !logParam.SourceLangXmls[kv.Key].EqualXmlString(kv.Value))
                    {
                        dicVersionLang[kv.Key] = kv.Value;
                    }
                }
            }

            bool isEqual = logParam.SourceXml.EqualXmlString(logParam.VersionXml);
            // When neither the main XML nor any language XML changed, null is returned and nothing
            // is logged.
            if (isEqual && dicVersionLang.Count == 0)
            {
                return null;
            }
            SequenceReader sequenceReader = new SequenceReader(ctx);
            string sql = @"INSERT INTO T_BAS_METADATALOG(FID,FOBJECTID,FUSERID,FREMARK,FEDITTYPE,FTYPE,FKERNELXML,FFULLKERNELXML)
  VALUES(@FID,@FOBJECTID,@FUSERID,@FREMARK,@FEDITTYPE,@FTYPE,@FKERNELXML,@FFULLKERNELXML)";
            List<SqlParam> parameters = new List<SqlParam>();
            // One sequence value from T_BAS_METADATALOG becomes the main row's FID; the language
            // rows reuse it to point back to this row.
            int fid = sequenceReader.GetSequence("T_BAS_METADATALOG", 1).FirstOrDefault();
            parameters.Add(new SqlParam("@FID", KDDbType.Int64, fid));
            parameters.Add(new SqlParam("@FOBJECTID", KDDbType.AnsiString, logParam.ObjectId));
            parameters.Add(new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId));
            parameters.Add(new SqlParam("@FREMARK", KDDbType.String, logParam.Remark));
            parameters.Add(new SqlParam("@FEDITTYPE", KDDbType.AnsiString, logParam.EditType));
            // If only language XML changed, the main row is written with type 2 and empty XML
            // columns. Otherwise it stores MetadataType, VersionXml and FullVersionXml.
            if (logParam.SourceXml.EqualXmlString(logParam.VersionXml))
            {
                parameters.Add(new SqlParam("@FTYPE", KDDbType.Int32, 2));//单多语言都修改、发布
                parameters.Add(new SqlParam("@FKERNELXML", KDDbType.Xml, string.Empty));
                //主数据行不记录多语言版本的完整xml
                parameters.Add(new SqlParam("@FFULLKERNELXML", KDDbType.Xml, string.Empty));
            }
            else
            {
                parameters.Add(new SqlParam("@FTYPE", KDDbType.Int32, logParam.MetadataType));
                parameters.Add(new SqlParam("@FKERNELXML", KDDbType.Xml, logParam.VersionXml));
                parameters.Add(new SqlParam("@FFULLKERNELXML", KDDbType.Xml, logParam.FullVersionXml));
            }
            List<SqlObject> list = new List<SqlObject>();
            // The main insert is first in the list, and each language insert that follows carries
            // the same fid.
            list.Add(new SqlObject(sql, parameters));
            //元数据修改日志多语言行
            if (dicVersionLang.Count > 0)
            {
                sql = "INSERT INTO T_BAS_METADATALOG_L(FPKID,FID,FLOCALEID,FKERNELXMLLANG) VALUES(@FPKID,@FID,@FLOCALEID,@FKERNELXMLLANG)";
                // One block of sequence values is fetched for all language rows, and pkids[index]
                // is paired with the dictionary entries in enumeration order.
                List<int> pkids = sequenceReader.GetSequence("T_BAS_METADATALOG_L", dicVersionLang.Count).ToList();
                int index = 0;
                foreach (KeyValuePair<int, string> kv in dicVersionLang)
                {
                    parameters = new List<SqlParam>();
                    parameters.Add(new SqlParam("@FPKID", KDDbType.Int32, pkids[index]));
                    parameters.Add(new SqlParam("@FID", KDDbType.Int32, fid));
                    parameters.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, kv.Key));
                    parameters.Add(new SqlParam("@FKERNELXMLLANG", KDDbType.Xml, kv.Value));
                    list.Add(new SqlObject(sql, parameters));
                    index++;
                }
            }
            return list;
        }

        /// <summary>
        /// Only ObjectId is checked; the other fields are not validated here.
        /// </summary>
        public static void CheckMetadataLogParam(MetadataLogParam logParam)
        {
            // A null, empty or whitespace ObjectId throws a KDException with the localized
            // message, before any SQL is built.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(logParam.ObjectId))
            {
                //元数据修改日志参数传递有误，业务对象标识不允许为空。
                throw new KDException(String.Empty, ResManager.LoadKDString("元数据修改日志参数传递有误，业务对象标识不允许为空。", "0151515155404000020385", SubSystemType.BOS));
            }
        }

        /// <summary>
        /// 写入版本日志
        /// </summary>
        [Obsolete("请改用 WriteMetadataLog(Context ctx, App.Core.Meta.MetadataLogParam logParam) 方法")]
        public static void WriteMetadataLog(Context ctx, string objectId, string type, string versionXml)
        {
            // Obsolete overloads build a MetadataLogParam the same way as the
            // GetMetadataLogInsertSql overloads and pass it to WriteMetadataLog. Their EditType is
            // string.Empty, so the forwarded call writes nothing.
            MetadataLogParam logParam = new MetadataLogParam();
            logParam.ObjectId = objectId;
            Int32.TryParse(type, out int metadataType);
            logParam.MetadataType = metadataType;
            logParam.SourceXml = string.Empty;
            logParam.VersionXml = versionXml;
            logParam.FullVersionXml = string.Empty;
            logParam.Remark = string.Empty;
            logParam.EditType = string.Empty;
            WriteMetadataLog(ctx, logParam);
        }
        [Obsolete("请改用 WriteMetadataLog(Context ctx, App.Core.Meta.MetadataLogParam logParam) 方法")]
        public static void WriteMetadataLog(Context ctx,
            string objectId, string type, string sourceXml, string versionXml, 
            string fullVersionXml, Dictionary<int,string> dicSourceLang, Dictionary<int, string> dicVersionLang)
        {
            MetadataLogParam logParam = new MetadataLogParam();
            logParam.ObjectId = objectId;
            Int32.TryParse(type, out int metadataType);
            logParam.MetadataType = metadataType;
            logParam.SourceXml = sourceXml;
            logParam.VersionXml = versionXml;
            logParam.FullVersionXml = fullVersionXml;
            logParam.SourceLangXmls = dicSourceLang;
            logParam.VersionLangXmls = dicVersionLang;
            logParam.Remark = string.Empty;
            logParam.EditType = string.Empty;
            WriteMetadataLog(ctx, logParam);
        }
        [Obsolete("请改用 WriteMetadataLog(Context ctx, App.Core.Meta.MetadataLogParam logParam) 方法")]
        public static void WriteMetadataLog(Context ctx,
            string objectId, string type, string sourceXml, string versionXml,
            string fullVersionXml, string remark, Dictionary<int, string> dicSourceLang, Dictionary<int, string> dicVersionLang)
        {
            MetadataLogParam logParam = new MetadataLogParam();
            logParam.ObjectId = objectId;
            Int32.TryParse(type, out int metadataType);
            logParam.MetadataType = metadataType;
            logParam.SourceXml = sourceXml;
            logParam.VersionXml = versionXml;
            logParam.FullVersionXml = fullVersionXml;
            logParam.SourceLangXmls = dicSourceLang;
            logParam.VersionLangXmls = dicVersionLang;
            logParam.Remark = remark;
            logParam.EditType = string.Empty;
            WriteMetadataLog(ctx, logParam);
        }
        /// <summary>
        /// 记录元数据修改日志
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="logParam">元数据修改日志参数</param>
        public static void WriteMetadataLog(Context ctx, MetadataLogParam logParam)
        {
            // SQL is built outside the try, so the ObjectId check's exception reaches the caller,
            // while a database failure in the batch is only logged.
            List<SqlObject> sqlList = GetMetadataLogInsertSql(ctx, logParam);
            try
            {
                if (sqlList != null && sqlList.Count > 0)
                {
                    // The main row and the language rows run as one batch, and a null or empty
                    // list skips the database.
                    DBUtils.ExecuteBatch(ctx, sqlList);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under "MetadataLog" and not rethrown, so a failed log write
                // does not fail the metadata save that called it.
                Kingdee.BOS.Log.Logger.Error("MetadataLog", ex.Message, ex);
            }
        }
        #endregion
    }
}

/*
 * Answers organization and base-data control questions by running SQL against the organization,
 * control-policy, allocation, assistant-data, affiliation and time-zone tables, and returns flags,
 * id lists, maps or DataTables. The methods do not call each other except through small private
 * helpers; what they share is CacheUtil, where several lookups (strategy type, organization
 * functions, time zones, control-policy maps) keep their results under ctx.DBId so repeat calls
 * skip the database. None of these methods removes a cached entry. Several methods paste
 * caller-supplied id lists straight into SQL text, so those arguments must already be
 * comma-separated numeric ids or quoted strings in the form each query expects.
 */
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.Organizations;
using Kingdee.BOS.Computing;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.BusinessFlow;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Report;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Data.SqlTypes;

namespace Kingdee.BOS.App.Core
{
    public partial class OrganizationService : IOrganizationService, IComputeTaskExecutor, IScheduleService
    {
        private const string solutionType = "solution";
        private const string planType = "plan";
        private const string syncAllocateInfo = "syncAllocateInfo";
        private const string syncAllocateInfos = "syncAllocateInfos";
        private const string syncFailInfos = "syncFailInfos";
        private const string syncAllocateStatus = "syncAllocateStatus";
        private const string syncAllocateStatuses = "syncAllocateStatuses";
        private const string allocateAfterCopyOrg = "allocateAfterCopyOrg";
        private const string syncAllocateInfosPart = "syncAllocateInfosPart";

        /// <summary>
        /// Static, so a single value is shared by every OrganizationService instance in the
        /// process.
        /// </summary>
        private static FilterMetaData filterMetaData;

        /// <summary>
        /// Returns the creating organization of every control-policy row for the base data type;
        /// one entry per policy row, so an org with several policies appears several times, and the
        /// list is empty when none exist.
        /// </summary>
        public List<long> GetBDPolicyCreateOrg(Context ctx, string formId) {
            List<long> list = new List<long>();
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(@"SELECT FCreateOrgId FROM t_org_bdctrlpolicy WHERE FBaseDataTypeId=@formId ");
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql.ToString(), new SqlParam("@formId", System.Data.DbType.String, formId)))
            {
                while (reader.Read())
                {
                    list.Add(Convert.ToInt64(reader[0]));
                }
            }
            return list;
        }

        /// <summary>
        /// Checks whether a business relation of srcOrgId, other than the one with id pk, already
        /// has a default entry of one of the given types.
        /// </summary>
        public bool IsRepeatDefaultBrType(Context ctx,int pk,int srcOrgId,List<int> listTypeId)
        {
            // The type ids become the IN list text, e.g. [3, 5] gives "3,5" and the clause reads
            // FBrTypeId in (3,5).
            var typeIdStr=string.Join<int>(",",listTypeId);
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(string.Format(@"select top 1 1 from t_org_bizrelation t1
                                        join t_org_bizrelationEntry t2 on t1.FBizRelationId=t2.FBizRelationId
                                        where t1.FBizRelationId<>@id and t1.FOrgId=@srcOrgId and t2.FIsDefault='1' and FBrTypeId in ({0}) ",typeIdStr));
            SqlParam[] param =
            {
                new SqlParam("@id", DbType.Int32,  pk)
                ,new SqlParam("@srcOrgId", DbType.Int32, srcOrgId)
            };
            // ExecuteScalar falls back to 0 when no row matches, so a result of 1 means a
            // conflicting default relation exists.
            int retl = DBUtils.ExecuteScalar<int>(ctx, sql.ToString(),0, param);
            return retl == 1;
        }
        /// <summary>
        /// 基础资料删除控制
        /// </summary>
        public bool IsBaseDataControlForbidden(Context ctx, string formId, long createOrgId, long userOrgId)
        {
            // Reads the target-org entries of the policy that createOrgId created for formId and
            // that point at userOrgId; the result becomes true if any such row has FISFORBIDDEN
            // "1" and stays false when no row is found.
            bool retl= false;
            // Both org ids are formatted into the SQL as plain numbers; only formId goes through a
            // parameter.
            string sql = string.Format(@"select A.FISFORBIDDEN from T_ORG_BDCtrlTOrgEntry A JOIN T_ORG_BDCtrlPolicy B ON A.FPOLICYID=B.FPOLICYID AND B.FCREATEORGID={0} AND B.FBASEDATATYPEID=@formId and A.FTARGETORGID={1}",
                            createOrgId,userOrgId);
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@formId", DbType.String, formId)))
            {
                while (reader.Read())
                {
                    if (DBReaderUtils.GetString(reader, "FISFORBIDDEN") == "1")
                    {
                        retl = true;
                    }
                }
            }
            return retl;
        }
        /// <summary>
        /// 基础资料修改控制
        /// </summary>
        public bool IsCreateBaseData(Context ctx, BusinessInfo info, string pkIdStrings)
        {
            bool retl = false;
            string createOrgIdKey = info.GetForm().CreateOrgFieldKey;
            string useOrgIdKey = info.GetForm().UseOrgFieldKey;
            string masterPkName = info.GetForm().MasterPKFieldName;
            string pkName = info.GetForm().PkFieldName;
            string tableName = info.GetEntity(0).TableName;
           
            StringBuilder strSql = new StringBuilder();
            // Counts the listed records whose create-org column differs from their use-org column;
            // pkIdStrings is inserted as the IN list, so it must be comma-separated key values
            // such as "1001,1002".
            strSql.AppendLine(string.Format(@"SELECT COUNT(1) FROM {0} WHERE {1}<>{2} and {3} in ({4})",
                            tableName, info.GetField(createOrgIdKey).FieldName, info.GetField(useOrgIdKey).FieldName, pkName, pkIdStrings));


            using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSql.ToString()))
            {
                while (reader.Read())
                {
                    int navTime = System.Convert.ToInt32(reader[0]);
                    // COUNT always yields one row, so the result is true only when the count is
                    // zero, i.e. every listed record is used by the org that created it. Example:
                    // if record 1002 has create org 1 and use org 2, the count is 1 and the method
                    // returns false.
                    if (navTime > 0)
                    {
                        retl = false;
                    }
                    else
                    {
                        retl = true;
                    }
                }
                reader.Close();
            }
            return retl;
        }

        /// <summary>
        /// 基础资料分配控制
        /// </summary>
        public bool IsIssueData(Context ctx, BusinessInfo info, string pkIdStrings, List<long> orgIds)
        {
            string tableName = info.Entrys[0].TableName;
            string pkName = info.GetForm().PkFieldName;
            string useOrgId = info.GetField(info.MainOrgField.Key).FieldName;
            // retl only records whether some listed record belongs to another org; the returned
            // value is isIssue.
            bool retl = true;
            bool isIssue = false;
            // With no table name or no ids, neither query runs and the method returns false.
            if (!StringUtils.IsEmpty(tableName) && !StringUtils.IsEmpty(pkIdStrings))
            {
                // Looks for any listed record whose main-org column differs from the current
                // organization id of ctx.
                string strSql = string.Format("SELECT TOP 1 1 FROM {0} WHERE {1} IN ({2}) AND {3}<>{4}", tableName, 
                    pkName, pkIdStrings, useOrgId, ctx.CurrentOrganizationInfo.ID.ToString());
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSql))
                {
                    while (reader.Read())
                    {
                        retl = false;
                    }
                    reader.Close();
                }
                // The issue table is only consulted when at least one record lives outside the
                // current org; if all records belong to the current org the result stays false.
                if (!retl)
                {
                    // The issue table name is the entity table name with "_ISSUE" appended; any
                    // row for the listed ids makes the result true.
                    strSql = string.Format("SELECT TOP 1 1 FROM {0} WHERE {1} IN ({2})", tableName + "_ISSUE", pkName, pkIdStrings);
                    using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSql))
                    {
                        while (reader.Read())
                        {
                            isIssue = true;
                        }
                        reader.Close();
                    }
                }
            }
            return isIssue;
        }

        /// <summary>
        /// 获取基础资料受控类型
        /// </summary>
        public int GetBaseDataType(Context ctx, string Id)
        {
            // Defaults to 1 when the type has no row in t_Meta_BaseDataType; if several rows came
            // back, the last one read would win.
            int strategyType=1;
            // Cached per database under a region built from GetRegion() plus "GetBaseDataType" and
            // keyed by the type id, so after the first call the table is not read again for that
            // id.
            object cachedValue = CacheUtil.GetCache(ctx.DBId, GetRegion() + "GetBaseDataType", Id);
            if (cachedValue != null)
            {
                return Convert.ToInt32(cachedValue);
            }
            string sql = @"SELECT FStrategyType FROM t_Meta_BaseDataType WHERE FBaseDataTypeID=@Id";
            using (IDataReader reader = DBUtils.ExecuteReader(ctx,sql, new SqlParam("@Id", DbType.String, Id)))
            {
                while (reader.Read())
                {
                    strategyType = Convert.ToInt32(reader[0]);
                }
                reader.Close();
            }
            // The default 1 is cached too, so a type with no row keeps answering 1 from the cache.
            CacheUtil.SetCache(ctx.DBId, GetRegion() + "GetBaseDataType", Id, strategyType);
            return strategyType;
        }

        /// <summary>
        /// 判断主数据是否被分配
        /// </summary>
        public bool IsAllocatedRecord(Context ctx, BusinessInfo info, string pkIds)
        {
            // An empty or null id list means nothing to check, so no query is issued.
            if (string.IsNullOrEmpty(pkIds))
            {
                return false;
            }
            string searchCond = string.Empty;           
            string strSQL = string.Empty;
            string tableName = info.GetForm().AllocateTableName;
            string formId = info.GetForm().Id;
            // Forms without their own allocation table fall back to the shared allocation entry
            // table.
            if (string.IsNullOrWhiteSpace(tableName)) {
                tableName = "T_ORG_BASEDATAALLOCATEENTRY";
            }
            // FSourceId is compared as text, so every id is wrapped in single quotes before going
            // into the SQL.
            if (pkIds.Contains(","))
            {
                searchCond = ChangeStringContentAddQuotes(pkIds);
                strSQL = string.Format("SELECT top 1 1 FROM {0} WHERE FFormId=@formId and FSourceId in ({1})", tableName, searchCond);
            }
            else
            {
                // A single id that already starts with a quote is used as is; otherwise "5"
                // becomes "'5'" and the clause reads FSourceId = '5'.
                if (pkIds.StartsWith("'"))
                {
                    searchCond = pkIds; 
                }
                else
                {
                    searchCond = "'" + pkIds + "'";
                }
                strSQL  = string.Format("SELECT top 1 1 FROM {0} WHERE FFormId=@formId and FSourceId = {1}", tableName, searchCond);
            }
            bool retl = false;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, new SqlParam("@formId", DbType.String, formId)))
            {
                if (reader.Read())
                {
                    retl = true;
                }
                reader.Close();
            }
            return retl;
        }

        /// <summary>
        /// Turns a comma list into a quoted IN list, e.g. "1,2" becomes "'1','2'". Input that
        /// already starts with a quote is returned unchanged.
        /// </summary>
        private string ChangeStringContentAddQuotes(string pkIds)
        {
            string result=string.Empty;
            StringBuilder strb = new StringBuilder();
            if (pkIds.StartsWith("'"))
            {
                result = pkIds;
            }
            else
            {
                // Empty entries are dropped, so "1,,2" still gives "'1','2'".
                string[] ids = pkIds.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var id in ids)
                {
                    strb.Append("'"+id+ "',");
                }
                result = strb.ToString();
                // When nothing is left after splitting, e.g. input ",", the result is "''" so the
                // IN clause never ends up empty.
                if (result.Length == 0)
                {
                    result = "''";
                }
                else
                {
                    // Removes the trailing comma that the loop leaves after the last quoted id.
                    result = result.Substring(0, result.Length - 1);
                }
            }
            return result;
        }

        /// <summary>
        /// 获取组织功能
        /// </summary>
        public List<OrgFuncs> GetOrgFuncsInfo(Context ctx)
        {
            // Only number and name are requested from the ORG_OrgFuncs form.
            List<SelectorItemInfo> selectorItemInfo = new List<SelectorItemInfo>();
            selectorItemInfo.Add(new SelectorItemInfo("FNUMBER"));
            selectorItemInfo.Add(new SelectorItemInfo("FNAME"));
            IViewService service = ServiceFactory.GetService<IViewService>(ctx);
            DynamicObject[] objs = service.Load(ctx, "ORG_OrgFuncs", selectorItemInfo, null);
            
            // The list is cached per database under the class's full name with the key
            // "ORG_OrgFuncs"; a cached list is returned as is.
            List<OrgFuncs> orgs = Kingdee.BOS.Util.CacheUtil.GetCache(ctx.DBId, string.Concat(this.GetType().FullName), "ORG_OrgFuncs") as List<OrgFuncs>;
            if (orgs != null)
            {
                return orgs;
            }

            orgs = new List<OrgFuncs>();
            foreach (var org in objs)
            {
                // Each loaded object is cast to OrgFuncs before the list is cached.
                orgs.Add((OrgFuncs)org);
            }
            Kingdee.BOS.Util.CacheUtil.SetCache(ctx.DBId, this.GetType().FullName, "ORG_OrgFuncs", orgs);
            return orgs;
        }
        
        /// <summary>
        /// 取得主数据引用的辅助资料关联的主数据类型
        /// </summary>
        public DataTable GetAssistDataType(Context ctx, string pkIds)
        {
            // Returns each distinct assistant-data type that owns the given entry ids, with its
            // strategy type; types with no t_meta_basedatatype row get 0 through isnull.
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT distinct t2.FID,isnull(t4.FStrategyType,0) as FStrategyType from T_BAS_ASSISTANTDATAENTRY t1 ");
            strSql.AppendLine(" join T_BAS_ASSISTANTDATA t2 on t1.FID=t2.FID ");
            strSql.AppendLine(" left join t_meta_basedatatype t4 on t2.FID=t4.FBaseDataTypeID ");
            // pkIds is inserted as a numeric IN list, e.g. "101,102".
            strSql.AppendLine("WHERE t1.FEntryID in (" + pkIds + ") ");
            return DBUtils.ExecuteDataSet(ctx, strSql.ToString()).Tables[0];
        }

        /// <summary>
        /// Groups the given entries by their assistant-data type and reads only the first group's
        /// count; the result is true when that group holds more than one of the entries. Which
        /// group comes first depends on the row order the database returns.
        /// </summary>
        public bool IsMulAssistData(Context ctx, string pkIds)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT count(1) from T_BAS_ASSISTANTDATAENTRY t1 ");
            strSql.AppendLine(" join T_BAS_ASSISTANTDATA t2 on t1.FID=t2.FID ");
            strSql.AppendLine("WHERE t1.FEntryID in (" + pkIds + ") ");
            strSql.AppendLine("GROUP BY t2.FID");
            bool ret = false;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSql.ToString()))
            {
                if (reader.Read())
                {
                    int count = Convert.ToInt32(reader[0]);
                    if (count > 1)
                    {
                        ret = true;
                    }
                }
                reader.Close();
            }
            return ret;
        }

        public List<long> GetOrgsInAffiliation(Context ctx, long orgId, long affiliationId)
        {
            List<long> refOrgs = new List<long>();
            // Loads the ORG_Affiliation form metadata to get the dynamic type used to read the
            // single affiliation record.
            var depMeta = new MetadataXmlReader(ctx).Load("ORG_Affiliation", true, true, false, 0, false);
            var depBusInfo = ((FormMetadata)depMeta).BusinessInfo;
            BusinessDataReader reader = new BusinessDataReader(ctx);
            var dep = (Affiliation)reader.LoadSingle(affiliationId, depBusInfo.GetDynamicObjectType(), true);
            // The org must appear in the affiliation either as a member or as a parent; if it does
            // not, the method returns an empty list.
            var query1 = dep.AffiliationEntrys.AsParallel().Where(p => p.OrgId == orgId || p.ParentOrgId == orgId);
            var result = query1.Count() > 0;
            if (!result)
            {
                return refOrgs;
            }
            // The result starts with orgId itself, and GetBelongOrgs then adds every descendant
            // below it in the affiliation.
            refOrgs.Add(orgId);
            GetBelongOrgs(refOrgs, orgId, dep); 
            return refOrgs;
        }

        /// <summary>
        /// Walks the affiliation depth first from rootId: each entry whose parent is rootId and
        /// whose org and parent org are loaded adds its org id once, then the walk descends into
        /// that org.
        /// </summary>
        private void GetBelongOrgs(List<long> refOrgs, long rootId, Affiliation affiliation)
        {
            // The TreeNode projection is only used to carry the child id as text; ids are
            // converted back to long below.
            var query2 = affiliation.AffiliationEntrys.AsParallel().Where(p => p.ParentOrgId == rootId && p.Org != null && p.ParentOrg != null).Select(p =>
                                            new TreeNode
                                            {
                                                id = p.Org.Id.ToString(),
                                                parentid = rootId.ToString(),
                                                text = p.Org.Name.ToString()
                                            });

            // The query uses PLINQ without ordering, so the order of ids in the result list can
            // differ between calls.
            foreach (var node in query2)
            {
                if (!refOrgs.Contains(Convert.ToInt64(node.id)))
                {
                    refOrgs.Add(Convert.ToInt64(node.id));
                }

                GetBelongOrgs(refOrgs, Convert.ToInt64(node.id), affiliation);
            }
        }

        public bool HasSubOrg(Context ctx, long orgId)
        {
            // Only direct, enabled (FFORBIDSTATUS 'A') children are counted; one matching row is
            // enough for true.
            string strSql = " SELECT TOP 2 1 FROM T_ORG_ORGANIZATIONS WHERE FPARENTID = @FPARENTID AND FFORBIDSTATUS = 'A' ";
            SqlParam[] sqlParams = new SqlParam[] { new SqlParam("@FPARENTID", DbType.Int64, orgId) };
            var dataObjColl = DBUtils.ExecuteDynamicObject(ctx, strSql, null, null, CommandType.Text, sqlParams);
            if (dataObjColl.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns only the direct, enabled children of orgId, not deeper levels, and an empty list
        /// when there are none.
        /// </summary>
        public List<long> GetSubOrgIds(Context ctx, long orgId)
        {
            List<long> subOrgIds = new List<long>();
            string strSql = " SELECT FORGID FROM T_ORG_ORGANIZATIONS WHERE FPARENTID = @FPARENTID AND FFORBIDSTATUS = 'A' ";
            SqlParam param = new SqlParam("@FPARENTID", KDDbType.Int64, orgId);
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, strSql, param))
            {
                while (dr.Read())
                {
                    subOrgIds.Add(DBReaderUtils.GetValue<long>(dr, "FORGID"));
                }
            }

            return subOrgIds;
        }

        private string GetTimeZoneKey(long orgId)
        {
            // Builds the per-org cache key, e.g. org 12 gives "GetOrgTimeZone_12", stored in the
            // "ORG_Organizations" region.
            return "GetOrgTimeZone_" + orgId;
        }

        /// <summary>
        /// 获取组织对应的时区
        /// </summary>
        public KDTimeZone GetOrgTimeZone(Context ctx, long orgId)
        {
            string key = GetTimeZoneKey(orgId);

            // A cached value is only used if it is a KDTimeZone; anything else falls through to
            // the database.
            object cachedValue = Kingdee.BOS.Util.CacheUtil.GetCache(ctx.DBId, "ORG_Organizations", key);
            if (cachedValue != null)
            {
                KDTimeZone kdTimeZone = cachedValue as KDTimeZone;
                if (kdTimeZone != null)
                {
                    return kdTimeZone;
                }
            }

            // 组织ID查时区ID
            string strSQL = " SELECT FTIMEZONE FROM T_ORG_ORGANIZATIONS WHERE FORGID = @FORGID ";
            // Stays 0 when the org row is missing, and in that case the system time zone from ctx
            // is used.
            long timeZoneId = 0;
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, strSQL, new SqlParam("@FORGID", KDDbType.Int64, orgId)))
            {
                if (dr.Read())
                {
                    timeZoneId = Convert.ToInt64(dr["FTIMEZONE"]);
                }
            }

            if (timeZoneId == 0)
            {
                // Fallbacks to the system time zone are cached as well, so a later change to the
                // org's time zone is not seen while that entry stays in the cache.
                Kingdee.BOS.Util.CacheUtil.SetCache(ctx.DBId, "ORG_Organizations", key, ctx.SystemTimeZone);
                return ctx.SystemTimeZone;
            }

            {
                StringBuilder query = new StringBuilder();
                query.AppendLine("select t1.FId,t1.FNumber,t2.FName,t2.FLOCALEID,t1.FTimeOffset,t1.FForbidStatus,t1.FDocumentStatus from T_BD_TIMEZONES t1");

                // The left join on the localized table keeps the time-zone row even when it has no
                // name in the user's locale; the LCID is formatted into the SQL as a number.
                query.AppendLine(string.Format(" left join T_BD_TIMEZONES_L t2 on t1.FId=t2.FId AND t2.FLOCALEID={0} where t1.FId = @FId ", ctx.UserLocale.LCID));
                string sql = query.ToString();
                List<SqlParam> paramList = new List<SqlParam>();
                paramList.Add(new SqlParam("@FId", KDDbType.Int64, timeZoneId));
                var timeZoneObj = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, paramList.ToArray());
                // Every failure to load the time-zone row takes the same path: cache and return
                // the system time zone.
                if (timeZoneObj == null)
                {
                    Kingdee.BOS.Util.CacheUtil.SetCache(ctx.DBId, "ORG_Organizations", key, ctx.SystemTimeZone);
                    return ctx.SystemTimeZone;
                }
                if (timeZoneObj.Count == 0)
                {
                    Kingdee.BOS.Util.CacheUtil.SetCache(ctx.DBId, "ORG_Organizations", key, ctx.SystemTimeZone);
                    return ctx.SystemTimeZone;
                }
                DynamicObject zoneDynObj = timeZoneObj[0];
                if (zoneDynObj == null)
                {
                    Kingdee.BOS.Util.CacheUtil.SetCache(ctx.DBId, "ORG_Organizations", key, ctx.SystemTimeZone);
                    return ctx.SystemTimeZone; ;
                }
                // The row is turned into a KDTimeZone and cached under the org key, so later calls
                // for this org skip both queries.
                KDTimeZone kdTimeZone = KDTimeZone.FromDynamicObject(zoneDynObj);
                Kingdee.BOS.Util.CacheUtil.SetCache(ctx.DBId, "ORG_Organizations", key, kdTimeZone);
                return kdTimeZone;
            }
        }

        /// <summary>
        /// 获取基础资料控制目标组织与字段控制权限数据集
        /// </summary>
        public Dictionary<long, DynamicObjectCollection> GetBaseDataControlPolicyDObj(Context ctx, long createOrgId, string formId)
        {
            // The cache key comes from GetKey with the creating org and form id; results for
            // different creating orgs are cached separately.
            string key = GetKey(createOrgId, formId);
            Dictionary<long, DynamicObjectCollection> dictPolicy = null;
            object cachedValue = CacheUtil.GetCache(ctx.DBId, GetType().FullName + ".GetBaseDataControlPolicyDObj", key);

            if (cachedValue != null)
            {
                dictPolicy = cachedValue as Dictionary<long, DynamicObjectCollection>;
                if (dictPolicy != null)
                {
                    return dictPolicy;
                }
            }

            dictPolicy = new Dictionary<long, DynamicObjectCollection>();

            // Joins each policy to its target-org entries and their field-control entries, giving
            // one row per target org and controlled field with its control type and default value.
            string strSQL = @"select orgEntry.FTARGETORGID, fieldEntry.FKEY, fieldEntry.FCONTROLTYPEID, fieldEntry.FDEFAULTVALUE from T_ORG_BDCTRLPOLICY policy, T_ORG_BDCTRLPROPENTRY fieldEntry, T_ORG_BDCTRLTORGENTRY orgEntry where policy.FPOLICYID = orgEntry.FPOLICYID and orgEntry.FTARGETORGENTRYID = fieldEntry.FTARGETORGENTRYID and policy.FBASEDATATYPEID = @FBASEDATATYPEID and policy.FCREATEORGID = @FCREATEORGID";
            DynamicObjectCollection dynObjColl = DBUtils.ExecuteDynamicObject(ctx, strSQL, null, null, CommandType.Text, new SqlParam("@FBASEDATATYPEID", DbType.AnsiString, formId), new SqlParam("@FCREATEORGID", DbType.Int64, createOrgId));

            // When there are no rows the method returns null instead of an empty map, and nothing
            // is cached, so the next call queries again; callers must handle null.
            if (dynObjColl.IsEmpty())
            {
                return null;
            }

            // Groups the rows by target org: each org id maps to a collection of its field-control
            // rows, created the first time that org is seen.
            foreach (DynamicObject dynObj in dynObjColl)
            {
                long orgId = Convert.ToInt64(dynObj["FTARGETORGID"]);
                DynamicObjectCollection dynObjOfOrgCollection;
                if (!dictPolicy.TryGetValue(orgId, out dynObjOfOrgCollection))
                {
                    dynObjOfOrgCollection = new DynamicObjectCollection(dynObjColl.DynamicCollectionItemPropertyType, null);
                    dictPolicy.Add(orgId, dynObjOfOrgCollection);
                }
                dynObjOfOrgCollection.Add(dynObj);
            }

            CacheUtil.SetCache(ctx.DBId, GetType().FullName + ".GetBaseDataControlPolicyDObj", key, dictPolicy);

            return dictPolicy;
        }

        /// <summary>
        /// 获取基础资料控制目标组织数据集
        /// </summary>
        public Dictionary<long, HashSet<long>> GetBaseDataControlPolicyOrgs(Context ctx, string formId)
        {
            // The key is built with 0 as the creating org, so one cache entry covers all creating
            // orgs of this form.
            string key = GetKey(0, formId);
            Dictionary<long, HashSet<long>> dictPolicy = new Dictionary<long, HashSet<long>>();
            object cachedValue = CacheUtil.GetCache(ctx.DBId, GetType().FullName + ".GetBaseDataControlPolicyOrgs", key);

            if(cachedValue != null)
            {
                dictPolicy = cachedValue as Dictionary<long, HashSet<long>>;
                if (dictPolicy != null)
                {
                    return dictPolicy;
                }
            }

            // Reads every policy of the form with its target orgs, without filtering by creating
            // org.
            string strSQL = @"select orgEntry.FTARGETORGID, policy.FCREATEORGID from T_ORG_BDCTRLPOLICY policy, T_ORG_BDCTRLTORGENTRY orgEntry where policy.FPOLICYID = orgEntry.FPOLICYID and policy.FBASEDATATYPEID = @FBASEDATATYPEID";
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, strSQL, new SqlParam("@FBASEDATATYPEID", KDDbType.AnsiString, formId)))
            {
                while (dr.Read())
                {
                    long createOrgId = Convert.ToInt64(dr["FCREATEORGID"]);
                    HashSet<long> targetOrgIds;
                    // Builds a map from creating org to its set of target orgs; the HashSet keeps
                    // each target once even if several rows repeat it.
                    if (!dictPolicy.TryGetValue(createOrgId, out targetOrgIds))
                    {
                        targetOrgIds = new HashSet<long>();
                        dictPolicy.Add(createOrgId, targetOrgIds);
                    }
                    targetOrgIds.Add(Convert.ToInt64(dr["FTARGETORGID"]));
                }
            }
            // Unlike GetBaseDataControlPolicyDObj, an empty map is cached and returned here, never
            // null.
            CacheUtil.SetCache(ctx.DBId, GetType().FullName + ".GetBaseDataControlPolicyOrgs", key, dictPolicy);

            return dictPolicy;
        }

        /// <summary>
        /// 取得基础资料可以分配的组织
        /// </summary>
        public DataTable GetAllocateOrg(Context ctx, String formId, long orgId)
        {
            StringBuilder strSql = new StringBuilder();
            // Lists the target orgs of the policy created by orgId for formId, with their number
            // and name in the user's locale.
            strSql.AppendLine("SELECT t3.FOrgID as FOrgID,t3.FNumber as FNumber,t4.FName as FName FROM t_org_bdctrlpolicy t1 ");
            strSql.AppendLine("join t_org_bdctrltorgentry t2 on t1.FPolicyID = t2.FPolicyID ");
            strSql.AppendLine("join t_org_organizations t3 on t2.FTARGETORGID = t3.FOrgID ");
            // This is an inner join on the localized table, so an org with no name in the user's
            // locale is left out of the result.
            strSql.AppendLine("join t_org_organizations_L t4 on t3.FOrgID=t4.FOrgID and t4.FLocaleID=@localeID ");
            strSql.AppendLine("WHERE t1.FCreateOrgID=@orgID and t1.FBASEDATATYPEID=@typeID ");
            List<SqlParam> lstParam = new List<SqlParam>();
            lstParam.Add(new SqlParam("@localeID", DbType.Int32, ctx.UserLocale.LCID));
            lstParam.Add(new SqlParam("@orgID", DbType.Int64, orgId));
            lstParam.Add(new SqlParam("@typeID", DbType.String, formId));
            return DBUtils.ExecuteDataSet(ctx, strSql.ToString(),lstParam).Tables[0];
        }
    }
}

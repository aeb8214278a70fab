/*
 * Answers organization questions for the application layer, mostly through direct SQL or the
 * business data reader. Base-data control policies are loaded per creating organization and form
 * type, cached per database, and turned into a dictionary keyed by target organization so that
 * single entries can be looked up. The lock and unlock field lists are built on that chain, and
 * ClearBDControlPolicyCache drops the cached results for one creator and form. The remaining
 * methods are separate queries: the default currency and rate type reached through the default
 * accounting system, finance start settings, whether an organization has assets, business
 * relationship organizations, and loading one organization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Core.Const;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Computing;
using Kingdee.BOS.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System.Data;
using Kingdee.BOS.SQL;
using Kingdee.BOS.Core.Log;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.Organizations;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.BaseData;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.App.Core
{
	public partial class OrganizationService : IOrganizationService, IComputeTaskExecutor, IScheduleService
	{
        #region 业务组织是否全局共享

        /// <summary>
        /// 获取业务组织查询可使用的分配的业务组织
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="formId">单据内码</param>
        /// <param name="orgId">使用的业务组织</param>
        /// <param name="lstOrgnizationIds">登录用户拥有单据权限的组织列表</param>
        public DataTable GetAllocateOrgList(Context ctx, string formId, long orgId, bool needBasicDataAddPermission, 
            List<long> lstOrgnizationIds)
        {
            // A null list counts as zero organizations, so the permission check below treats null
            // and empty the same way.
            int count = 0;
            if (lstOrgnizationIds != null)
            {
                count = lstOrgnizationIds.Count;
            }

            // When permission filtering is required but the user has no permitted organizations,
            // nothing can match, so an empty DataTable with no columns is returned and the
            // database is never queried.
            if (needBasicDataAddPermission && count <= 0)
            {
                return new DataTable();
            }

            StringBuilder strSql = new StringBuilder();
            strSql.AppendLine("SELECT t2.FTARGETORGID,t3.FNUMBER,t4.FNAME,t3.FORGFUNCTIONS,t4.FADDRESS,t4.FDESCRIPTION,t3.FPOSTCODE,t3.FCONTACT ");
            strSql.AppendLine("FROM T_ORG_BDCTRLPOLICY t1 ");
            strSql.AppendLine("join T_ORG_BDCTRLTORGENTRY t2 on t1.FPolicyID = t2.FPolicyID ");
            strSql.AppendLine("join T_ORG_ORGANIZATIONS t3 on t2.FTARGETORGID = t3.FORGID ");
            // A left join keeps target organizations that have no name row in the user's locale;
            // for those, FNAME and the other t4 columns come back null.
            strSql.AppendLine("Left join T_ORG_ORGANIZATIONS_L t4 on t3.FORGID = t4.FORGID AND t4.FLOCALEID = @localeID");
            strSql.AppendLine("WHERE t1.FBaseDataTypeID = @typeID and t1.FCreateOrgId = @orgID ");
            // Only organizations with forbid status 'A' and document status 'C' are listed.
            strSql.AppendLine(" and t3.FForbidStatus = 'A' and t3.FDocumentStatus = 'C' ");

            if (needBasicDataAddPermission)
            {
                // The fragment selects from the @IDS array parameter, and the appended WHERE
                // correlates its b.FID with each target organization, so only targets in
                // lstOrgnizationIds survive.
                var strSqlInner = StringUtils.GetSqlWithCardinality(count, "@IDS", 1, false);
                strSql.AppendLine("and EXISTS (" + strSqlInner + " WHERE t2.FTARGETORGID = b.FID)");
            }

            strSql.AppendLine(" order by t3.FNUMBER,t4.FNAME ");

            List<SqlParam> param = new List<SqlParam>();
            param.Add(new SqlParam("@localeID", KDDbType.Int32, ctx.UserLocale.LCID));
            param.Add(new SqlParam("@typeID", KDDbType.String, formId));
            param.Add(new SqlParam("@orgID", KDDbType.Int64, orgId));
            // @IDS is added only when the EXISTS clause was appended, which keeps the parameter
            // list matching the SQL text.
            if (needBasicDataAddPermission)
            {
                param.Add(new SqlParam("@IDS", KDDbType.Int64Array, lstOrgnizationIds.ToArray()));
            }

            return DBUtils.ExecuteDataSet(ctx, strSql.ToString(), param).Tables[0];
        }

        public BaseDataControlPolicy GetBaseDataControlPolicy(Context ctx, long createOrgId, string formId)
        {
            // The cache key joins the creator ID and form ID, for example createOrgId 100 and
            // formId "F1" give "GetBaseDataControlPolicy100F1"; it is stored under the database ID
            // and this class's full name.
            string key = GetKey(createOrgId, formId);
            BaseDataControlPolicy result = null;
            object cachedPolicy = CacheUtil.GetCache(ctx.DBId, this.GetType().FullName, key);
            if (cachedPolicy != null)
            {
                // The as-cast yields null when the cached object is not a BaseDataControlPolicy;
                // the code then falls through and reloads from the database instead of failing.
                result = (cachedPolicy as BaseDataControlPolicy);
                //避免反序列化失败
                if (result != null)
                {
                    return result;
                }
            }
            List<SelectorItemInfo> selectFieldCollection = new List<SelectorItemInfo>
			{
				new SelectorItemInfo("FBASEDATATYPEID"),
				new SelectorItemInfo("FCREATEORGID"),
				new SelectorItemInfo("FTARGETORGID"),
				new SelectorItemInfo("FKEY"),
				new SelectorItemInfo("FCONTROLTYPEID"),
				new SelectorItemInfo("FDEFAULTVALUE"),
				new SelectorItemInfo("FLOCKED")
			};
            OQLFilter filter = new OQLFilter();
            OQLFilterHeadEntityItem headFilterItem = new OQLFilterHeadEntityItem
            {
                FilterString = string.Format(" FBASEDATATYPEID ='{0}' AND FCREATEORGID={1}", formId == null ? null : formId.Replace("'", "''"), createOrgId)
            };
            filter.Add(headFilterItem);
            BusinessDataReader businessDataReader = new BusinessDataReader(ctx);
            DynamicObject[] policies = businessDataReader.Load("ORG_BaseDataControlPolicy", selectFieldCollection, filter);
            // When no policy exists, null is returned and nothing is cached, so each later call
            // for the same pair queries again.
            if (policies.IsEmpty<DynamicObject>())
            {
                return null;
            }

            // Only the first loaded policy is used, and it is cached until
            // ClearBDControlPolicyCache removes it.
            result = (BaseDataControlPolicy)policies[0];
            CacheUtil.SetCache(ctx.DBId, this.GetType().FullName, key, result);
            return result;
        }

        private string GetKey(long createOrgId, string formId)
        {
            return "GetBaseDataControlPolicy" + createOrgId + formId;
        }
        /// <summary>
        /// 删除基础资料分配缓存
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="createOrgId"></param>
        /// <param name="formId"></param>
        public void ClearBDControlPolicyCache(Context ctx, long createOrgId, string formId)
        {
            string key = GetKey(createOrgId, formId);
            // Three cache regions are cleared: the policy cached above, a DynamicObject variant
            // under the same key, and an organization list keyed with creator 0, for example
            // "GetBaseDataControlPolicy0F1".
            CacheUtil.ClearCache(ctx.DBId, GetType().FullName, key);
            CacheUtil.ClearCache(ctx.DBId, GetType().FullName + ".GetBaseDataControlPolicyDObj", key);
            CacheUtil.ClearCache(ctx.DBId, GetType().FullName + ".GetBaseDataControlPolicyOrgs", GetKey(0, formId));
        }

        public BaseDataControlPolicyTargetOrgEntry GetBaseDataControlEntry(Dictionary<long, BaseDataControlPolicyTargetOrgEntry> dctBasedataControl, long orgId)
        {
            BaseDataControlPolicyTargetOrgEntry entry = null;
            // The dictionary must not be null; CreateBasedataControlEntry always returns a
            // non-null one, and an organization with no entry yields null.
            if (dctBasedataControl.TryGetValue(orgId, out entry))
            {
                return entry;
            }
            return null;
        }

        /// <summary>
        /// 创建业务组织与基础资料可使用业务组织的分配关系字典
        /// </summary>
        /// <param name="basedataControl"></param>
        /// <returns></returns>
        public Dictionary<long, BaseDataControlPolicyTargetOrgEntry> CreateBasedataControlEntry(BaseDataControlPolicy basedataControl)
        {
            // A null policy gives an empty dictionary, so callers can look up entries without
            // checking for null first.
            Dictionary<long, BaseDataControlPolicyTargetOrgEntry> dctBasedataControl = new Dictionary<long, BaseDataControlPolicyTargetOrgEntry>();
            if (basedataControl != null)
            {
                foreach (BaseDataControlPolicyTargetOrgEntry entry in basedataControl.TargetOrgEntrys)
                {
                    // The indexer overwrites rather than throwing, so if two entries share a
                    // TargetOrgId the later one wins.
                    dctBasedataControl[entry.TargetOrgId] = entry;
                }
            }
            return dctBasedataControl;
        }

        /// <summary>
        /// 获取锁定的字段列表
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="formId">单据内码</param>
        /// <param name="createOrgId">创建组织</param>
        /// <param name="useOrgId">使用的业务组织</param>
        /// <returns></returns>
        public List<string> GetBDCtrlLockFieldList(Context ctx, string formId, long createOrgId, long useOrgId)
        {
            List<string> lockFieldList = new List<string>();
            // Policy, dictionary and entry are resolved through the cached chain; when there is no
            // policy or no entry for useOrgId, the result is an empty list.
            BaseDataControlPolicy bdControlObject = this.GetBaseDataControlPolicy(ctx, createOrgId, formId);
            Dictionary<long, BaseDataControlPolicyTargetOrgEntry> dictBdCrtl = CreateBasedataControlEntry(bdControlObject);
            BaseDataControlPolicyTargetOrgEntry entry = GetBaseDataControlEntry(dictBdCrtl, useOrgId);

            if (entry != null)
            {
                foreach (BaseDataControlPolicyPropertyEntry propEntry in entry.PropertyEntrys)
                {
                    // A property is listed only when Locked equals 1, and the "FLevel" key is
                    // always excluded; repeated keys in PropertyEntrys would be added more than
                    // once.
                    if ((propEntry.Locked == 1) && propEntry.Key != "FLevel")
                    {
                        lockFieldList.Add(propEntry.Key);
                    }
                }
            }
            MetaDataService metadataSrv = new MetaDataService();
            FormMetadata meta = (FormMetadata)metadataSrv.Load(ctx, formId, true);
            return lockFieldList;
        }
        
        /// <summary>
        /// 根据使用组织批量获取锁定字段
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="formId">类型</param>
        /// <param name="useOrgDic">使用组织信息</param>
        /// <returns></returns>
        public Dictionary<long, Dictionary<long, List<string>>> GetBDCtrlLockFieldLists(Context ctx, string formId, Dictionary<long, List<long>> useOrgDic)
        {
            // The result maps creating organization to target organization to the list of locked
            // field keys.
            Dictionary<long, Dictionary<long, List<string>>> useOrgLockFields = new Dictionary<long, Dictionary<long, List<string>>>();

            var service = ServiceHelper.GetService<IBusinessDataService>();

            var dbService = ServiceHelper.GetService<IDBService>();
            // The temporary table name comes from the DB service and is released again with
            // DeleteTemporaryTableName after the query.
            string tempTable = dbService.CreateTemporaryTableName(ctx);
            string createTmpTableSql = string.Format("CREATE TABLE {0}(FCEATEORGID INT, FUSEORGID INT);", tempTable);

            DBUtils.Execute(ctx, createTmpTableSql);
            // The in-memory table carries the temp table's name and the same two Int64 columns, so
            // BulkInserts can write the creator and use-org pairs into it.
            DataTable orgTable = PrepareDataTable(ctx, tempTable);
            // GetDatas returns an empty array for an empty dictionary, so no rows are loaded.
            object[][] datas = GetDatas(orgTable, useOrgDic);
            // BeginLoadData and EndLoadData bracket the row loading so that notifications and
            // constraints are held until all rows are in.
            orgTable.BeginLoadData();

            foreach (object[] objs in datas)
            {
                orgTable.LoadDataRow(objs, true);
            }
            orgTable.EndLoadData();

            DBUtils.BulkInserts(ctx, "", "", orgTable);

            // The query selects every locked property row for the form across all creating
            // organizations, read from the policy tables.
            string querySql = @"
                                                                    select T0.FCREATEORGID, T1.FTARGETORGID, T2.FKEY from T_ORG_BDCtrlPolicy T0 
                                                                    inner join T_ORG_BDCtrlTOrgEntry T1 on T0.FPOLICYID = T1.FPOLICYID 
                                                                    inner join T_ORG_BDCtrlPropEntry T2 on T1.FTARGETORGENTRYID = T2.FTARGETORGENTRYID
                                                                    where T0.FBASEDATATYPEID = @FormId and T2.FLOCKED = '1'";

            using (IDataReader reader = DBUtils.ExecuteReader(ctx, querySql, new SqlParam("@FormId", KDDbType.String, formId)))
            {
                while (reader.Read())
                {
                    // Values are converted through ToString, so the ID columns parse the same way
                    // whatever numeric type the provider returns.
                    long createId = Convert.ToInt64(reader["FCREATEORGID"].ToString());
                    long targetOrg = Convert.ToInt64(reader["FTARGETORGID"].ToString());
                    string key = reader["FKEY"].ToString();


                    Dictionary<long, List<string>> lockFields;
                    // The nested dictionaries are created on first sight; for example, rows
                    // (100,200,"FName"), (100,200,"FSpec") and (100,300,"FName") give
                    // {100:{200:[FName,FSpec],300:[FName]}}.
                    if (!useOrgLockFields.TryGetValue(createId, out lockFields))
                    {
                        lockFields = new Dictionary<long, List<string>>();
                        useOrgLockFields.Add(createId, lockFields);
                    }
                    List<string> strList;
                    if (!lockFields.TryGetValue(targetOrg, out strList))
                    {
                        strList = new List<string>();
                        lockFields.Add(targetOrg, strList);
                    }
                    strList.Add(key);
                }
            }

            dbService.DeleteTemporaryTableName(ctx, new string[] { tempTable });
            return useOrgLockFields;
        }

        /// <summary>
        /// Flattens the dictionary into one [createOrgId, useOrgId] row per use organization, in
        /// the column order of PrepareDataTable.
        /// </summary>
        private object[][] GetDatas(DataTable orgTable, Dictionary<long,List<long>> useOrgDic)
        {
            if (useOrgDic.Count == 0)
            {
                return new object[0][];
            }
            // The first pass sizes the array exactly; for example, {1:[10,11], 2:[20]} gives a
            // count of 3.
            int count = 0;
            foreach (long createOrgId in useOrgDic.Keys)
            {
                List<long> useOrgs = useOrgDic[createOrgId];
                count += useOrgs.Count;
            }

            object[][] datas = new object[count][];
            int i = 0;
            // The second pass fills rows in dictionary order, giving [1,10], [1,11], [2,20] for
            // the example above; i ends equal to count.
            foreach (long createOrgId in useOrgDic.Keys)
            {
                List<long> useOrgs = useOrgDic[createOrgId];

                foreach (long useOrgId in useOrgs)
                {
                    object[] objs = new object[2];
                    datas[i] = objs;
                    objs[0] = createOrgId;
                    objs[1] = useOrgId;
                    i++;
                }
            }
            return datas;
        }
        private DataTable PrepareDataTable(Context ctx, string tempTable)
        {
            // The two Int64 columns are added in the same order and with the same names as the
            // CREATE TABLE statement, FCEATEORGID first and then FUSEORGID.
            DataTable orgTable = new DataTable(tempTable);
            DataColumn dcol = new DataColumn();
            dcol.DataType = System.Type.GetType("System.Int64");
            dcol.ColumnName = "FCEATEORGID";
            orgTable.Columns.Add(dcol);

            dcol = new DataColumn();
            dcol.DataType = System.Type.GetType("System.Int64");
            dcol.ColumnName = "FUSEORGID";

            orgTable.Columns.Add(dcol);

            return orgTable;
        }

        /// <summary>
        /// 获取不允许锁定的字段列表
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="formId">单据内码</param>
        /// <param name="createOrgId">创建组织</param>
        /// <param name="useOrgId">使用的业务组织</param>
        /// <returns></returns>
        public HashSet<string> GetBDCtrlUnLockFieldList(Context ctx, string formId, long createOrgId, long useOrgId)
        {
            // Uses the same cached lookup as GetBDCtrlLockFieldList but keeps the keys whose
            // Locked equals 0; the HashSet drops duplicate keys.
            HashSet<string> lockFieldList = new HashSet<string>();
            BaseDataControlPolicy bdControlObject = this.GetBaseDataControlPolicy(ctx, createOrgId, formId);
            Dictionary<long, BaseDataControlPolicyTargetOrgEntry> dictBdCrtl = CreateBasedataControlEntry(bdControlObject);
            BaseDataControlPolicyTargetOrgEntry entry = GetBaseDataControlEntry(dictBdCrtl, useOrgId);

            if (entry != null)
            {
                foreach (BaseDataControlPolicyPropertyEntry propEntry in entry.PropertyEntrys)
                {
                    // Only Locked values 0 and 1 are handled by the two list methods; any other
                    // value appears in neither list, and "FLevel" is excluded from both.
                    if ((propEntry.Locked == 0) && propEntry.Key != "FLevel")
                    {
                        lockFieldList.Add(propEntry.Key);
                    }
                }
            }
            MetaDataService metadataSrv = new MetaDataService();
            FormMetadata meta = (FormMetadata)metadataSrv.Load(ctx, formId, true);
            return lockFieldList;
        }

        private static void AddFieldListKey(List<string> lockFieldList, string key)
        {
            // Adds a key only when it is not blank and not already present; Contains scans the
            // list, so a large list gets slower with each insert.
            if (!String.IsNullOrWhiteSpace(key) && !lockFieldList.Contains(key))
            {
                lockFieldList.Add(key);
            }
        }
        #endregion

        #region 系统参数

        /// <summary>
        /// 根据业务组织获取默认会计本位币
        /// </summary>
        /// <param name="bizOrgID">业务组织</param>
        /// <returns>默认会计本位币</returns>
        public long GetDefCurrencyIDByBizOrgID(Context ctx, long bizOrgID)
        {
            // Returns 0 whenever GetDefCurrencyAndExchangeTypeByBizOrgID returns null, so 0 means
            // that no currency could be determined.
            long defCurrencyID = 0;

            JSONObject infoObj = GetDefCurrencyAndExchangeTypeByBizOrgID(ctx, bizOrgID);
            if (infoObj != null)
            {
                defCurrencyID = Convert.ToInt64(infoObj["FCyForID"]);
            }

            return defCurrencyID;
        }

        /// <summary>
        /// 根据业务组织获取默认会计本位币和汇率类型
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="bizOrgID">业务组织ID</param>
        /// <returns></returns>
        public JSONObject GetDefCurrencyAndExchangeTypeByBizOrgID(Context ctx, long bizOrgID)
        {
            // Each lookup step below returns null as soon as it finds nothing, so a non-null
            // result always holds both FCyForID and FRateType.
            JSONObject result = null;

            if (bizOrgID == 0)
            {
                return result;
            }

            // ExecuteScalar returns the first column of the first row; with no default accounting
            // system found, it returns the given default 0.
            string strSql = "SELECT FACCTSYSTEMID from T_ORG_ACCOUNTSYSTEM WHERE FDocumentStatus='C' AND FForbidStatus='A' AND FIsDefault='1'";
            long acctSystemID = DBUtils.ExecuteScalar<long>(ctx, strSql, 0, null);
            if (acctSystemID == 0)
            {
                //方案为空(没有选择默认方案)
                return result;
            }

            // The UNION finds the main organization of an accounting entry with FACOUNTTYPE 1 in
            // the default system, either where bizOrgID is a sub-organization under that entry or
            // where bizOrgID is itself the main organization.
            strSql = @" SELECT T1.FMainOrgID 
                                       FROM T_ORG_ACCTSYSENTRY T1 
                                       INNER JOIN T_ORG_ACCTSYSDETAIL T2 ON T2.FEntryID=T1.FEntryID 
                                       INNER JOIN T_ORG_ACCOUNTSYSTEM T3 ON T3.FAcctSystemID=T1.FAcctSystemID 
                                       WHERE T3.FForbidStatus='A' AND T1.FACOUNTTYPE=1 AND T2.FSubOrgID = @FSubOrgID 
                                       and T3.FDocumentStatus='C' AND T3.FAcctSystemID = @FAcctSystemID
                                      UNION 
                        SELECT T1.FMainOrgID 
                                       FROM T_ORG_ACCTSYSENTRY T1 
                                       INNER JOIN T_ORG_ACCOUNTSYSTEM T2 ON T2.FAcctSystemID = T1.FAcctSystemID 
                                       WHERE T2.FForbidStatus='A' AND T2.FDocumentStatus='C' AND T1.FACOUNTTYPE = 1  
                                       AND T1.FMainOrgID= @FMainOrgID AND T2.FAcctSystemID = @FAccountSystemID ";
            // The same two values are bound under two names each, because each half of the UNION
            // uses its own parameter names.
            long accordOrgID = DBUtils.ExecuteScalar<long>(ctx, strSql, 0, new SqlParam("@FSubOrgID", KDDbType.Int64, bizOrgID),
                                                           new SqlParam("@FAcctSystemID", KDDbType.Int64, acctSystemID),
                                                           new SqlParam("@FMainOrgID", KDDbType.Int64, bizOrgID),
                                                           new SqlParam("@FAccountSystemID", KDDbType.Int64, acctSystemID));

            if (accordOrgID == 0)
            {
                //组织方案中无此业务对应组织
                return result;
            }

            // Both values are longs, so string formatting yields plain numbers; only the first
            // matching entry's default accounting policy is read.
            strSql = string.Format(@" select T1.FACCTSYSTEMID,t2.FMAINORGID as FACCTORGID,t2.FDEFACCTPOLICY as FACCTPOLICYID
 from T_ORG_ACCOUNTSYSTEM t1
 inner join T_ORG_ACCTSYSENTRY t2 on t2.FACCTSYSTEMID=t1.FACCTSYSTEMID
 where t1.FACCTSYSTEMID={0} and t2.FMAINORGID in ({1}) ", acctSystemID, accordOrgID);

            DynamicObjectCollection rows = DBUtils.ExecuteDynamicObject(ctx, strSql);
            if (rows == null || rows.Count == 0)
            {
                //没有找到对应组织
                return result;
            }

            long acctPolicyID = Convert.ToInt64(rows[0]["FACCTPOLICYID"]);
            long currencyID = 0;
            long rateTypeID = 0;
            List<SqlParam> lstParam = new List<SqlParam>();
            lstParam.Add(new SqlParam("@AcctPolicyId", KDDbType.Int64, acctPolicyID));
            strSql = "SELECT FRATETYPEID,FCURRENCYID FROM T_FA_ACCTPOLICY WHERE FACCTPOLICYID=@AcctPolicyId ";
            // The accounting policy gives the currency and the rate type; a missing policy row
            // ends the chain with null.
            rows = DBUtils.ExecuteDynamicObject(ctx, strSql, null, null, System.Data.CommandType.Text, lstParam.ToArray());

            if (rows == null || rows.Count == 0)
            {
                //会计政策为空
                return result;
            }

            currencyID = Convert.ToInt64(rows[0]["FCURRENCYID"]);
            rateTypeID = Convert.ToInt64(rows[0]["FRATETYPEID"]);


            // For example, currency 1 and rate type 2 produce {"FCyForID":1,"FRateType":2}.
            JSONObject infoObj = new JSONObject();
            infoObj.Add("FCyForID", currencyID);
            infoObj.Add("FRateType", rateTypeID);

            return infoObj;
        }

        /// <summary>
        /// 检查是否存在资产，即是否存在未清理资产
        /// 目前只检查卡片
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="orgId"></param>
        /// <returns></returns>
        public bool IsExistAssets(Context ctx, long orgId)
        {
            // Counts cards of the organization whose FAssetCurStatus is not '4'; select 1 makes
            // the scalar 1 when any row exists.
            string sqlStr = string.Format("select 1 from T_FA_CARD where FAssetOrgID={0} and FAssetCurStatus<>'4'", orgId);
            // With no rows, ExecuteScalar returns default(int), 0, so the result is false.
            return DBUtils.ExecuteScalar<int>(ctx, sqlStr, default(int)) > 0;
        }

        #endregion

        #region 会计信息
        /// <summary>
        /// 根据业务组织取对应的启用会计期间
        /// </summary>
        /// <param name="bizOrgID">执行组织ID</param>
        /// <returns>业务组织，启用年度，启用会计期间</returns>
        public JSONObject GetFinStartInfoByBizOrgID(Context ctx, long bizOrgID)
        {
            if (bizOrgID == 0)
            {
                return null;
            }

            StringBuilder sqlString = new StringBuilder();
            sqlString.AppendLine("SELECT T5.FKEY, T5.FORGID, T5.FVALUE");
            sqlString.AppendLine("FROM T_ORG_ACCOUNTSYSTEM T1 INNER JOIN T_ORG_ACCTSYSENTRY T2 ON T1.FACCTSYSTEMID = T2.FACCTSYSTEMID ");
            sqlString.AppendLine("INNER JOIN T_ORG_ACCTSYSDETAIL T3 ON T2.FENTRYID = T3.FENTRYID");
            sqlString.AppendLine("INNER JOIN T_BD_ACCOUNTBOOK T4 ON T1.FACCTSYSTEMID = T4.FACCTSYSTEMID AND T2.FMAINORGID = T4.FACCOUNTORGID");
            sqlString.AppendLine("INNER JOIN T_BAS_SYSTEMPROFILE T5 ON T5.FACCOUNTBOOKID = T4.FBOOKID ");
            sqlString.AppendLine("WHERE T1.FISDEFAULT = '1' AND T2.FACOUNTTYPE = '1' AND T4.FBOOKTYPE = '1' ");

            sqlString.AppendLine(" AND T1.FDOCUMENTSTATUS = 'C' AND T2.FDOCUMENTSTATUS = 'C' AND T4.FDOCUMENTSTATUS = 'C'");
            // Append is used here instead of AppendLine, and the trailing space keeps this line
            // apart from the next AND clause.
            sqlString.Append(" AND T5.FCATEGORY = 'GL' AND T5.FORGID = 0 ");

            // Expects one system-profile row for each of StartDate, StartPeriod and StartYear on
            // the default system's GL account book for the sub-organization.
            sqlString.AppendLine("AND T5.FKEY IN ('StartDate','StartPeriod','StartYear') AND T3.FSUBORGID = @BizOrgID");

            // The organization ID is bound as its string form under an Int64 parameter type.
            SqlParam pSubOrgID = new SqlParam("@BizOrgID", KDDbType.Int64, bizOrgID.ToString());

            DataTable dtInfo = DBUtils.ExecuteDataSet(ctx, sqlString.ToString(), pSubOrgID).Tables[0];
            // Exactly three rows are required; fewer rows, or more from several matching books,
            // return null rather than a partial or mixed result.
            if (dtInfo == null || dtInfo.Rows.Count != 3)
            {
                return null;
            }

            // The result holds "ID" plus one entry per FKEY, for example ID, StartDate,
            // StartPeriod and StartYear.
            JSONObject finInfo = new JSONObject();
            finInfo.Add("ID", bizOrgID);
            foreach (DataRow dr in dtInfo.Rows)
            {
                finInfo.Add(dr["FKEY"].ToString(), dr["FVALUE"]);

            }
            return finInfo;
        }


        #endregion

        #region 业务组织之间的业务往来关系

        public object[] GetOrgByBizRelationship(Context ctx, string sourceOrgId, string bizRelationshipTypeId, bool isDefault)
        {
            // Returns the related organizations of sourceOrgId for one relationship type, filtered
            // by the default flag passed as the string "1" or "0"; FISDEFAULT is left unqualified
            // in this query.
            string strSql = @"select FRELATIONORGID
                            from t_org_bizrelation a 
                            inner join t_org_bizrelationEntry b on a.FBIZRELATIONID=b.FBIZRELATIONID
                            where a.FBRTYPEID = @BRTYPEID and FISDEFAULT = @ISDEFAULT and b.FORGID = @ORGID";
            SqlParam[] param = { new SqlParam("@BRTYPEID", KDDbType.String, bizRelationshipTypeId), new SqlParam("@ISDEFAULT", KDDbType.String, isDefault ? "1" : "0"), new SqlParam("@ORGID", KDDbType.String, sourceOrgId) };

            // Only the first column of each row is kept, so the array holds the FRELATIONORGID
            // values as returned by the provider.
            var resultOrg = DBUtils.ExecuteEnumerable(ctx, strSql, CommandType.Text, param).Select(p => p.GetValue(0)).ToArray();

            return resultOrg;
        }

        public object[] GetOrgByBizRelationship(Context ctx, long sourceOrgId, long bizRelationshipTypeId, bool isPositive, bool isOnlyDefault = false)
        {
            StringBuilder sqlSb = new StringBuilder();
            SqlParam[] param = { new SqlParam("@BRTYPEID", KDDbType.Int64, bizRelationshipTypeId), new SqlParam("@ORGID", KDDbType.Int64, sourceOrgId) };
            // When positive, the query finds the organizations related to sourceOrgId; otherwise
            // it runs the other way, finding organizations whose relation organization is
            // sourceOrgId.
            if (isPositive)
            {
                sqlSb.Append(@"select FRELATIONORGID
                            from t_org_bizrelation a 
                            inner join t_org_bizrelationEntry b on a.FBIZRELATIONID=b.FBIZRELATIONID
                            where a.FBRTYPEID = @BRTYPEID and b.FORGID = @ORGID");
            }
            else
            {
                sqlSb.Append(@"select b.FORGID
                            from t_org_bizrelation a 
                            inner join t_org_bizrelationEntry b on a.FBIZRELATIONID=b.FBIZRELATIONID
                            where a.FBRTYPEID = @BRTYPEID and b.FRELATIONORGID = @FRELATIONORGID");
                // The parameter array is replaced because the reverse query binds the source
                // organization as @FRELATIONORGID instead of @ORGID.
                param = new[] { new SqlParam("@BRTYPEID", KDDbType.Int64, bizRelationshipTypeId), new SqlParam("@FRELATIONORGID", KDDbType.Int64, sourceOrgId) };
            }

            if (isOnlyDefault)
            {
                // The default flag column depends on direction: FISDEFAULT for forward lookups and
                // FISDEFAULTSORG for reverse ones, both on the entry table.
                sqlSb.Append(string.Format(" AND b.{0} = '1' ", isPositive ? "FISDEFAULT" : "FISDEFAULTSORG"));
            }

            var resultOrg = DBUtils.ExecuteEnumerable(ctx, sqlSb.ToString(), CommandType.Text, param).Select(p => p.GetValue(0)).ToArray();

            return resultOrg;
        }

        #endregion

        private List<SelectorItemInfo> GetOrgColumn()
        {
            // The column list is built once and kept in _selectKeys, so every later call returns
            // the same list instance.
            if (_selectKeys == null)
            {
                _selectKeys = new List<SelectorItemInfo>
                {
                    new SelectorItemInfo("FOrgID"),
                    new SelectorItemInfo("FNumber"),
                    new SelectorItemInfo("FName"),
                    new SelectorItemInfo("FOrgFunctions"),
                    new SelectorItemInfo("FACCTORGTYPE"),
                    new SelectorItemInfo("FDOCUMENTSTATUS")
                };
            }

            return _selectKeys;
        }

        #region 业务组织是否全局共享
        public Organization ReadOrgInfoByOrgId(Context ctx, long orgId)
        {
            Organization orgInfo = null;
            var orgColumns = GetOrgColumn();
            OQLFilter oqlfilter = new OQLFilter();
            OQLFilterHeadEntityItem filter = new OQLFilterHeadEntityItem();
            // orgId is a long, so the formatted filter holds only a number.
            filter.FilterString = string.Format(" FOrgID={0}", orgId);
            oqlfilter.Add(filter);

            BusinessDataReader reader = new BusinessDataReader(ctx);
            var orgObjs = reader.Load("ORG_Organizations", orgColumns, oqlfilter);
            // When no organization matches, null is returned; otherwise the first loaded object is
            // wrapped in an Organization.
            if (orgObjs.Count() > 0)
            {
                orgInfo = new Organization(orgObjs[0]);
            }

            return orgInfo;
        }
        #endregion
    }
}

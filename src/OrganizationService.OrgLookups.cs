/*
 * Reads organization data for the current user and database and turns it into organization lists,
 * id/number/name conversions, a default organization, a set of source organizations and a sync
 * notice. The two list methods run the same join of user-organization links, organizations and
 * localized names; GetDefaultOrganizations builds on the filtered list and the user's saved login
 * organization. The id, number and name lookups keep their results in the ORG_Organizations cache
 * region for ctx.DBId. IsExistUnreadLog reads the auto-allocation log and then marks the rows it
 * reported as notified. SyncFailData sends a failed sync record to one of two allocate-table
 * updaters based on its execute type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Core.BaseService;
using Kingdee.BOS.Computing;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 组织机构服务实现
    /// </summary>
    public partial class OrganizationService : IOrganizationService, IComputeTaskExecutor, IScheduleService
    {
        /// <summary>
        /// 产生报错，更新执行记录表状态
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="syncObj"></param>
        private void SyncFailData(Context ctx, dynamic syncObj)
        {
            // syncObj is dynamic, so its members are resolved at run time; if DetailIds is not a
            // List<string>, the as cast gives null and the ToArray call below throws.
            List<string> detailIds = syncObj.DetailIds as List<string>;
            string formId = syncObj.FormId as string;
            string excuteType = syncObj.ExcuteType as string;
            // Type "2" goes to SyncAllocateInfo, and "3" or "4" go to SyncAllocateStatus, which
            // also receives the type; any other value, null included, updates nothing.
            if (excuteType == "2")
            {
                var syncAllocateInfo = new SyncAllocateInfo();
                // ToArray<object> turns the string ids into the object array the updater takes;
                // because the other arguments are dynamic, the overload is bound at run time.
                syncAllocateInfo.UpdateAllocateTable(detailIds.ToArray<object>(), formId, ctx,
                    syncObj.SyncTime,
                    syncObj.SyncCount,
                    syncObj.Id,
                    syncObj.usedTime);
            }
            else if (excuteType == "3" || excuteType == "4")
            {
                var syncAllocateStatus = new SyncAllocateStatus();
                syncAllocateStatus.UpdateAllocateTable(detailIds.ToArray<object>(), formId, ctx, excuteType,
                    syncObj.SyncTime,
                    syncObj.SyncCount,
                    syncObj.Id,
                    syncObj.usedTime);
            }
        }
        #region IOrganizationService 成员

        /// <summary>
        /// Returns a localized failure message, a fixed in-progress message, or string.Empty when
        /// the user has no unnotified log rows from the last day.
        /// </summary>
        public string IsExistUnreadLog(Context ctx)
        {
            // The current user id is matched against FALLOCATEID, and this one parameter is reused
            // by all three statements below.
            var sqlParam =new SqlParam("@FALLOCATEID", KDDbType.Int64,ctx.UserId);
            // Looks for rows with run status P or F that are not yet notified and were synced
            // within the last day (getdate() - 1 goes back one day); IF EXISTS ... SELECT 1 yields
            // a row only when one matches.
            var sSql = new StringBuilder("IF EXISTS(SELECT 1 FROM T_ORG_AUTOALLOCLOGINFO WHERE FRUNSTATUS in ('P', 'F') AND FALLOCATEID = @FALLOCATEID AND FISNOTIFY = '0' AND FSYNCTIME > getdate() - 1)");
            sSql.AppendLine("BEGIN");
            sSql.AppendLine("SELECT 1");
            sSql.AppendLine("END");
            var message = string.Empty;
            using (var reader = DBUtils.ExecuteReader(ctx, sSql.ToString(), sqlParam))
            {
                // Read returns true only when the IF branch ran its SELECT 1.
                if (reader.Read())
                {
                    message = ResManager.LoadKDString("数据同步出现问题，请通过分配执行情况查看原因。", "002014000004667", Kingdee.BOS.Resource.SubSystemType.BOS);
                }
            }
            // Runs only when no P or F row was found; any other unnotified row from the last day,
            // whatever its status, gives the in-progress message.
            if (message == string.Empty)
            {
                sSql.Clear();
                sSql.Append("IF EXISTS(SELECT 1 FROM T_ORG_AUTOALLOCLOGINFO WHERE FALLOCATEID = @FALLOCATEID AND FISNOTIFY = '0' AND FSYNCTIME > getdate() - 1)");
                sSql.AppendLine("BEGIN");
                sSql.AppendLine("SELECT 1");
                sSql.AppendLine("END");
                using (var reader = DBUtils.ExecuteReader(ctx, sSql.ToString(), sqlParam))
                {
                    if (reader.Read())
                    {
                        message = "正在同步，请通过分配执行情况查看同步情况。";
                    }
                }
            }
            // Once either message is chosen, every unnotified row of this user from the last day
            // is flagged '1', whatever its status. The next call then returns empty until new log
            // rows arrive.
            if (!string.IsNullOrWhiteSpace(message))
            {
                sSql.Clear();
                sSql.Append("update T_ORG_AUTOALLOCLOGINFO set FISNOTIFY = '1' where FALLOCATEID = @FALLOCATEID AND FISNOTIFY = '0' AND FSYNCTIME > getdate() - 1");
                DBUtils.Execute(ctx, sSql.ToString(), sqlParam);
            }
            return message;
        }

        /// <summary>
        /// 获取有数据权限的使用组织
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="userId">用户ID</param>
        /// <returns></returns>
        public List<OrganizationInfo> GetUsedOrganizations(Context ctx, long userId)
        {
            List<OrganizationInfo> orgNumbers = new List<OrganizationInfo>();
            // Keeps only organizations with document status 'C' and forbid status 'A'. The inner
            // join on the _L table drops any organization that has no name row for the thread
            // culture's LCID.
            string query = @"select  org.FORGID,org.fnumber,org_L.Fname,org.FORGFUNCTIONS,org.FACCTORGTYPE from t_sec_userorg UserOrg
                             INNER JOIN t_org_organizations org on UserOrg.forgid=org.forgid
                             INNER JOIN t_org_organizations_L org_L ON org.forgid=org_L.forgid
                             where org.FDOCUMENTSTATUS ='C' AND org.FFORBIDSTATUS='A' and UserOrg.fuserid=@fuserid and org_L.flocaleid=@flocaleid";
            List<SqlParam> parameters = new List<SqlParam>();
            parameters.Add(new SqlParam("@fuserid", KDDbType.Int32, userId));
            parameters.Add(new SqlParam("@flocaleid", KDDbType.Int32, ctx.CurrentThread.CurrentCulture.LCID));
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, query, parameters))
            {
                while (reader.Read())
                {
                    OrganizationInfo info = new OrganizationInfo();
                    info.ID = DBReaderUtils.GetInt(reader, "FORGID");
                    info.AcctOrgType = DBReaderUtils.GetString(reader, "FACCTORGTYPE");
                    info.Name = new LocaleValue(DBReaderUtils.GetString(reader, "Fname"), ctx.CurrentThread.CurrentCulture.LCID);

                    // FORGFUNCTIONS is a comma-separated id list, and parts that do not parse as
                    // long are skipped. For example "101,102,,x" gives [101, 102], and an empty
                    // value gives an empty list.
                    string[] temp = DBReaderUtils.GetString(reader, "FORGFUNCTIONS").Split(',');
                    List<long> tempInt = new List<long>();
                    for (int i = 0; i < temp.Length; i++)
                    {
                        if (long.TryParse(temp[i].ToString(), out long tempNumber))
                        {
                            tempInt.Add(tempNumber);
                        }
                    }
                    info.FunctionIds = tempInt;
                    orgNumbers.Add(info);
                }
            }
            return orgNumbers;
        }

        /// <summary>
        /// 获取全部组织
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<OrganizationInfo> GetOrganizations(Context ctx, long userId)
        {
            List<OrganizationInfo> orgNumbers = new List<OrganizationInfo>();
            // Same query and mapping as GetUsedOrganizations but without the document and forbid
            // status filters, so every organization linked to the user with a name in the current
            // locale is returned.
            string query = @"select  org.FORGID,org.fnumber,org_L.Fname,org.FORGFUNCTIONS,org.FACCTORGTYPE from t_sec_userorg UserOrg
                             INNER JOIN t_org_organizations org on UserOrg.forgid=org.forgid
                             INNER JOIN t_org_organizations_L org_L ON org.forgid=org_L.forgid
                             where UserOrg.fuserid=@fuserid and org_L.flocaleid=@flocaleid";
            List<SqlParam> parameters = new List<SqlParam>();
            parameters.Add(new SqlParam("@fuserid", KDDbType.Int32, userId));
            parameters.Add(new SqlParam("@flocaleid", KDDbType.Int32, ctx.CurrentThread.CurrentCulture.LCID));
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, query, parameters))
            {
                while (reader.Read())
                {
                    OrganizationInfo info = new OrganizationInfo();
                    info.ID = DBReaderUtils.GetInt(reader, "FORGID");
                    info.AcctOrgType = DBReaderUtils.GetString(reader, "FACCTORGTYPE");
                    info.Name = new LocaleValue(DBReaderUtils.GetString(reader, "Fname"), ctx.CurrentThread.CurrentCulture.LCID);

                    string[] temp = DBReaderUtils.GetString(reader, "FORGFUNCTIONS").Split(',');
                    List<long> tempInt = new List<long>();
                    for (int i = 0; i < temp.Length; i++)
                    {
                        if (long.TryParse(temp[i].ToString(), out long tempNumber))
                        {
                            tempInt.Add(tempNumber);
                        }
                    }
                    info.FunctionIds = tempInt;
                    orgNumbers.Add(info);
                }
            }
            return orgNumbers;
        }

        public Int64 GetOrgIdByNumber(Context ctx, String orgNumber)
        {
            Int64 orgId = 0;
            // The key holds the number itself, so each distinct number has its own entry in the
            // per-database ORG_Organizations region.
            string cacheKey = string.Format("GetOrgIdByNumber_{0}", orgNumber);
            object cacheValue = CacheUtil.GetCache(ctx.DBId, "ORG_Organizations", cacheKey);
            if (cacheValue == null)
            {
                string query = string.Format(@"SELECT FORGID FROM T_ORG_Organizations WHERE FNUMBER=@OrgNumber", orgNumber);
                SqlParam param = new SqlParam("@OrgNumber", KDDbType.AnsiString, orgNumber);
                // The value goes in through @OrgNumber. When no organization has this number the
                // result is 0, and that 0 is cached like a real id, so later calls return 0 while
                // the entry stays.
                orgId = DBUtils.ExecuteScalar<long>(ctx, query, 0, param);
                cacheValue = orgId;
                CacheUtil.SetCache(ctx.DBId, "ORG_Organizations", cacheKey, cacheValue);
            }
            // Convert.ToInt64 unboxes both the freshly cached long and a value read back from the
            // cache.
            return Convert.ToInt64(cacheValue);
        }

        public String GetOrgNumberById(Context ctx, Int64 orgId)
        {
            string orgNumber = string.Empty;
            // Keyed per id in the same region as the number lookup; each direction caches its own
            // entries.
            string cacheKey = string.Format("GetOrgNumberById_{0}", orgId);
            object cacheValue = CacheUtil.GetCache(ctx.DBId, "ORG_Organizations", cacheKey);
            if (cacheValue == null)
            {
                string query = string.Format(@"SELECT FNUMBER FROM T_ORG_Organizations WHERE FORGID=@OrgId", orgId);
                SqlParam param = new SqlParam("@OrgId", KDDbType.Int64, orgId);
                // string.Empty is the default when no row matches, and it is cached the same way
                // as a found number.
                orgNumber = DBUtils.ExecuteScalar<string>(ctx, query, string.Empty, param);
                cacheValue = orgNumber;
                CacheUtil.SetCache(ctx.DBId, "ORG_Organizations", cacheKey, cacheValue);
            }
            return cacheValue.ToString();
        }

        public LocaleValue GetOrgNameById(Context ctx, Int64 orgId)
        {
            string cacheKey = string.Format("GetOrgNameById_{0}", orgId);
            // The as cast treats an entry of another type as a cache miss, so the names are
            // reloaded.
            LocaleValue orgName = CacheUtil.GetCache(ctx.DBId, "ORG_Organizations", cacheKey) as LocaleValue;
            if (orgName == null)
            {
                orgName = new LocaleValue();
                string query = @"SELECT FLOCALEID,FName FROM T_ORG_Organizations_L WHERE FORGID=@OrgId";
                SqlParam param = new SqlParam("@OrgId", KDDbType.Int64, orgId);
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, query, param))
                {
                    while (reader.Read())
                    {
                        // Each locale row adds one entry keyed by its LCID, so the LocaleValue
                        // holds the name in every stored language. An id with no rows caches an
                        // empty LocaleValue.
                        orgName[DBReaderUtils.GetInt(reader, "FLOCALEID")] = DBReaderUtils.GetString(reader, "FName");
                    }
                }
                CacheUtil.SetCache(ctx.DBId, "ORG_Organizations", cacheKey, orgName);
            }
            return orgName;
        }

        /// <summary>
        /// 获取默认组织
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public OrganizationInfo GetDefaultOrganizations(Context ctx, long userId)
        {
            OrganizationInfo org = null;
            // 获取有权限的组织
            List<OrganizationInfo> orgNumbers = this.GetUsedOrganizations(ctx, userId);
            // Returns null when the user has no organization that passes the status filters.
            if (orgNumbers == null || orgNumbers.Count == 0) return org;
            // 先获取最后一次选择的组织
            string loginorgid = ServiceFactory.GetUserParameterService(ctx).Load(ctx, "LoginOrgValue", userId, "");
            if (string.IsNullOrWhiteSpace(loginorgid))
            {
                return orgNumbers[0];
            }
            // For example, a saved "100005" matches the organization with ID 100005. If that
            // organization is no longer in the filtered list, the first row is used instead. The
            // query has no ORDER BY, so that is whichever row the database returns first.
            org = orgNumbers.Where(item => item.ID.ToString() == loginorgid).FirstOrDefault();
            if (org == null)
            {
                org = orgNumbers[0];
            }
            return org;
        }

        /// <summary>
        /// 根据单据类型和目标组织获取源组织
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="formId"></param>
        /// <param name="destOrgId"></param>
        /// <returns></returns>
        public HashSet<long> GetFilterSourceOrgIds(Context ctx, string formId, long destOrgId)
        {
            var sqlParam = new List<SqlParam>();
            sqlParam.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));
            sqlParam.Add(new SqlParam("@FDESTORGID", KDDbType.Int64, destOrgId));
            var sourceOrgIds = new HashSet<long>();
            // Collects the creating organizations of control policies for this base data type
            // whose target organization is destOrgId. The HashSet collapses duplicates when
            // several policies share a creator.
            string sSql = @"SELECT FCREATEORGID
                        FROM T_ORG_BDCTRLPOLICY LEFT JOIN T_ORG_BDCTRLTORGENTRY ON T_ORG_BDCTRLPOLICY.FPOLICYID = T_ORG_BDCTRLTORGENTRY.FPOLICYID
                        WHERE FBASEDATATYPEID = @FFORMID AND FTARGETORGID = @FDESTORGID";
            using (var reader = DBUtils.ExecuteReader(ctx, sSql, sqlParam))
            {
                while (reader.Read())
                {
                    long orgId = 0;
                    if (reader["FCREATEORGID"] != null)
                    {
                        orgId = Convert.ToInt64(reader["FCREATEORGID"]);
                        sourceOrgIds.Add(orgId);
                    }
                }
                reader.Close();
            }
            return sourceOrgIds;
        }

        #endregion
    }
}

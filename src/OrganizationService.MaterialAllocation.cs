/*
 * Checks whether materials named by number can be allocated from their creating organization to a
 * main business organization, and reads or writes the records behind base-data allocation.
 * NeedAllocateMaterial drives the check. It loads material records through the view service and
 * rejects numbers that have no control policy toward the target organization. It then sorts the
 * rest into source-side and destination-side status buckets and returns either the ids still
 * needing allocation or error messages keyed per caller. The other public methods query allocation
 * entries by form, destination organization, source id or destination id, list disabled
 * organizations, and write a run log with a locale row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.Organizations.ApplyAllocateMaterials;
using Kingdee.BOS.Computing;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core
{
    public partial class OrganizationService : IOrganizationService, IComputeTaskExecutor, IScheduleService
    {
        /// <summary>
        /// Static, so one list is shared by every instance of this partial class; it starts null.
        /// </summary>
        public static List<SelectorItemInfo> _selectKeys = null;

        /// <summary>
        /// Returns the source ids already allocated to destOrgId for formId, read from the shared
        /// allocation entry table; repeated source ids collapse because the result is a HashSet.
        /// </summary>
        public HashSet<string> GetFilterHasAllocatedSourceIds(Context ctx, string formId, long destOrgId)
        {
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));
            paramList.Add(new SqlParam("@FDESTORGID", KDDbType.Int64, destOrgId));
            HashSet<string> sourceIds = new HashSet<string>();
            string sql = @"SELECT FSOURCEID 
                        FROM T_ORG_BASEDATAALLOCATEENTRY 
                        WHERE FFORMID = @FFORMID AND FDESTORGID = @FDESTORGID";
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    string sourceId = string.Empty;
                    if (reader["FSOURCEID"] != null)
                    {
                        sourceId = reader["FSOURCEID"].ToString();
                        sourceIds.Add(sourceId);
                    }
                }
                reader.Close();
            }
            return sourceIds;
        }

        /// <summary>
        /// Keeps the order and duplicates of lstMaterialNumbers, returning each entry not found in
        /// lstExistMaterialNumbers; e.g. existing {"M1"} and input {"M1","M2","M2"} give
        /// {"M2","M2"}. List.Contains makes this a linear scan per entry.
        /// </summary>
        private List<string> GetNotExistMaterialNumbers(List<string> lstExistMaterialNumbers, List<string> lstMaterialNumbers)
        {
            List<string> notExistNumbers = new List<string>();
            foreach (string number in lstMaterialNumbers)
            {
                if (!lstExistMaterialNumbers.Contains(number))
                {
                    notExistNumbers.Add(number);
                }
            }
            return notExistNumbers;
        }

        /// <summary>
        /// Finds the requested numbers whose materials were created in another organization that no
        /// BD_MATERIAL control policy links to mainOrgId; materials created in mainOrgId itself are
        /// never returned. Numbers are de-duplicated first, and an empty input returns an empty
        /// list without querying.
        /// </summary>
        private List<string> GetNoPolicyMaterialNumbers(Context ctx, List<string> lstMaterialNumbers, long mainOrgId)
        {
            List<string> noPolicyNumbers = new List<string>();
            List<SqlParam> paramList = new List<SqlParam>();
            string[] numbers = lstMaterialNumbers.Distinct().ToArray();
            if (numbers.Length == 0)
            {
                return noPolicyNumbers;
            }
            // The cardinality fragment turns the @IDS table parameter into a row source whose FID
            // column is matched against FNUMBER.
            string cardinalitySql = StringUtils.GetSqlWithCardinality(numbers.Length, "@IDS", 2, true);
            paramList.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, numbers));
            paramList.Add(new SqlParam("@UseOrgId", KDDbType.Int64, mainOrgId));
            // Tm holds distinct number and creating-org pairs outside mainOrgId; the left join to
            // policies targeting mainOrgId leaves Tp null only where no policy from that creating
            // org exists. Example: material M1 created in org 5 with no policy row from 5 to
            // mainOrgId is returned, but if such a row exists it is not.
            string sql = string.Format(@"SELECT FNumber 
                                        FROM 
                                        (
                                            SELECT distinct FNUMBER,FCreateOrgId FROM T_BD_MATERIAL A 
                                            WHERE EXISTS (SELECT 1 FROM {0} B WHERE B.FID=A.FNUMBER) 
                                                    AND FCreateOrgId<>@UseOrgId
                                        ) Tm LEFT JOIN
                                        (
                                            select FCreateOrgId,FTargetOrgId FROM 
                                            T_ORG_BDCTRLTORGENTRY t1 
                                            join T_ORG_BDCTRLPOLICY t2 on t1.FPolicyID=t2.FPolicyID
                                            where FBaseDataTypeId='BD_MATERIAL' and FTargetOrgId=@UseOrgId
                                        ) Tp ON Tm.FCreateOrgId=Tp.FCreateOrgId 
                                        WHERE Tp.FCreateOrgId is null", cardinalitySql);
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    if (reader["FNumber"] != null)
                    {
                        string number = reader["FNumber"].ToString();
                        noPolicyNumbers.Add(number);
                    }
                }
                reader.Close();
            }
            return noPolicyNumbers;
        }

        /// <summary>
        /// Loads from the view-service cache every BD_MATERIAL record whose number is in the list
        /// and that is either the master record (FMaterialId equals FMasterId) or the copy used by
        /// mainOrgId. An empty list returns an empty array without building a filter.
        /// </summary>
        private DynamicObject[] GetMaterialInfos(Context ctx, List<string> lstMaterialNumbers, long mainOrgId)
        {
            if (lstMaterialNumbers.Count == 0)
            {
                return new DynamicObject[0];
            }
            // Builds the IN list as quoted literals, turning null into an empty string and
            // doubling embedded single quotes; trimming the trailing comma after the loop relies
            // on the list being non-empty.
            StringBuilder numbers = new StringBuilder();
            foreach (string number in lstMaterialNumbers)
            {
                numbers.Append("'");
                numbers.Append((number ?? string.Empty).Replace("'", "''"));
                numbers.Append("',");
            }
            string numberList = numbers.ToString();
            numberList = numberList.Substring(0, numberList.Length - 1);
            List<SelectorItemInfo> selector = new List<SelectorItemInfo>();
            selector.Add(new SelectorItemInfo("FMasterId"));
            selector.Add(new SelectorItemInfo("FMaterialId"));
            selector.Add(new SelectorItemInfo("FNumber"));
            selector.Add(new SelectorItemInfo("FDocumentStatus"));
            selector.Add(new SelectorItemInfo("FForbidStatus"));
            selector.Add(new SelectorItemInfo("FUseOrgId"));
            selector.Add(new SelectorItemInfo("FCreateOrgId"));
            IViewService viewService = ServiceFactory.GetService<IViewService>(ctx);
            DynamicObject[] materials = viewService.LoadFromCache(ctx, "BD_MATERIAL", selector,
                OQLFilter.CreateHeadEntityFilter(string.Concat(new object[] { "FNumber in (", numberList, ") and (FMaterialId=FMasterId or FUseOrgId=", mainOrgId, ")" })));
            return materials;
        }

        /// <summary>
        /// Sorts each loaded record into status buckets. A record whose creating and using orgs
        /// match counts as the source-org record, and any other record counts as a copy in the
        /// destination org. Status "C" with forbid status "A" is normal; otherwise a non-"C" status
        /// and a "B" forbid status are recorded independently, so one number can land in both
        /// lists. Example with mainOrgId 100: a record created and used by 1 with C/A goes only to
        /// SourceOrgNormalNumbers, while one created by 1 and used by 100 with C/B goes to
        /// DestOrgForbidNumbers.
        /// </summary>
        private MaterialStatusCheckInfos GetMaterialNumbersCheckInfo(DynamicObject[] objs, long mainOrgId)
        {
            MaterialStatusCheckInfos checkInfos = new MaterialStatusCheckInfos();
            string number, documentStatus, forbidStatus;
            long useOrgId, createOrgId;
            foreach (DynamicObject obj in objs)
            {
                number = ObjectUtils.Object2String(obj["Number"]);
                documentStatus = ObjectUtils.Object2String(obj["DocumentStatus"]);
                forbidStatus = ObjectUtils.Object2String(obj["ForbidStatus"]);
                useOrgId = ObjectUtils.Object2Int64(obj["UseOrgId_Id"], 0L);
                createOrgId = ObjectUtils.Object2Int64(obj["CreateOrgId_Id"], 0L);
                if (createOrgId == useOrgId)
                {
                    if (documentStatus == "C" && forbidStatus == "A")
                    {
                        checkInfos.SourceOrgNormalNumbers.Add(number);
                        // A normal record created and used by mainOrgId itself also counts as
                        // present in the destination, so it is later dropped from the allocation
                        // list.
                        if (useOrgId == mainOrgId)
                        {
                            checkInfos.DestOrgNormalNumbers.Add(number);
                        }
                    }
                    else
                    {
                        if (documentStatus != "C")
                        {
                            checkInfos.SourceOrgNotAuditNumbers.Add(number);
                        }
                        if (forbidStatus == "B")
                        {
                            checkInfos.SourceOrgForbidNumbers.Add(number);
                        }
                    }
                }
                else if (documentStatus == "C" && forbidStatus == "A")
                {
                    checkInfos.DestOrgNormalNumbers.Add(number);
                }
                else
                {
                    if (documentStatus != "C")
                    {
                        checkInfos.DestOrgNotAuditNumbers.Add(number);
                    }
                    if (forbidStatus == "B")
                    {
                        checkInfos.DestOrgForbidNumbers.Add(number);
                    }
                }
            }
            return checkInfos;
        }

        /// <summary>
        /// Every loaded record whose Number is still listed adds its Id and Number, so one number
        /// can yield several Ids when loaded records share it. Returns an empty result when either
        /// input is empty.
        /// </summary>
        private NeedAllocateInfos GetNeedAllocateMaterialIds(Context ctx, List<string> lstMaterialNumbers, DynamicObject[] objs)
        {
            NeedAllocateInfos allocateInfos = new NeedAllocateInfos();
            if (lstMaterialNumbers.Count == 0 || objs.Count() == 0)
            {
                return allocateInfos;
            }
            string id, number;
            foreach (DynamicObject obj in objs)
            {
                id = obj["Id"].ToString();
                number = obj["Number"].ToString();
                if (lstMaterialNumbers.Contains(number))
                {
                    allocateInfos.lstNeedAllocateMaterialIds.Add(id);
                    allocateInfos.lstNeedAllocateMaterialNumbers.Add(number);
                }
            }
            return allocateInfos;
        }

        /// <summary>
        /// dicMaterialNumbers maps caller keys to material numbers, and error messages use the same
        /// keys, or "0" for empty input. The checks run in order and each returns early on failure:
        /// empty input, missing control policy, source and destination status, then numbers with no
        /// normal source record. Numbers already normal in the destination are removed, and the
        /// remaining numbers with loaded records become the allocation list.
        /// </summary>
        public NeedAllocateInfos NeedAllocateMaterial(Context ctx, Dictionary<string, string> dicMaterialNumbers, long mainOrgId)
        {
            NeedAllocateInfos result = new NeedAllocateInfos();
            List<string> materialNumbers = dicMaterialNumbers.Values.ToList();
            // Zero means no organization was given, so the context's current organization becomes
            // the target.
            if (mainOrgId == 0L)
            {
                mainOrgId = ctx.CurrentOrganizationInfo.ID;
            }
            // GetMaterialInfos returns an empty array for an empty list, so this call queries
            // nothing when no numbers were passed.
            DynamicObject[] materials = GetMaterialInfos(ctx, materialNumbers, mainOrgId);
            if (materialNumbers.Count == 0)
            {
                string emptyMessage = ResManager.LoadKDString("没有传入物料编码", "002002000021873", SubSystemType.BOS, new object[0]);
                result.dicErrorMessages.Add("0", emptyMessage);
                return result;
            }
            // A policy failure ends the call before any status check and reports every key whose
            // number lacks a policy.
            List<string> noPolicyNumbers = GetNoPolicyMaterialNumbers(ctx, materialNumbers, mainOrgId);
            if (noPolicyNumbers.Count > 0)
            {
                result.needAllocate = false;
                foreach (KeyValuePair<string, string> item in dicMaterialNumbers)
                {
                    if (noPolicyNumbers.Contains(item.Value))
                    {
                        string message = string.Format(ResManager.LoadKDString("物料编码{0}缺少分配到当前组织的基础资料控制策略，请联系管理员添加", "002002000020074", SubSystemType.BOS, new object[0]), item.Value);
                        result.dicErrorMessages.Add(item.Key, message);
                    }
                }
                return result;
            }
            MaterialStatusCheckInfos checkInfos = GetMaterialNumbersCheckInfo(materials, mainOrgId);
            // Each key gets at most one message. The source-forbidden check adds first, and later
            // checks add only when the key has no message yet, so the earliest matching check in
            // this order wins.
            foreach (KeyValuePair<string, string> item in dicMaterialNumbers)
            {
                if (checkInfos.SourceOrgForbidNumbers.Contains(item.Value))
                {
                    result.needAllocate = false;
                    string message = string.Format(ResManager.LoadKDString("物料编码{0}在源组织下状态为禁用，不能进行分配操作", "002002000021874", SubSystemType.BOS, new object[0]), item.Value);
                    result.dicErrorMessages.Add(item.Key, message);
                }
                if (checkInfos.SourceOrgNotAuditNumbers.Contains(item.Value))
                {
                    result.needAllocate = false;
                    string message = string.Format(ResManager.LoadKDString("物料编码{0}在源组织下单据状态不是【已审核】，不能进行分配操作。", "002002030041963", SubSystemType.BOS, new object[0]), item.Value);
                    if (!result.dicErrorMessages.ContainsKey(item.Key)) result.dicErrorMessages.Add(item.Key, message);
                }
                if (checkInfos.DestOrgForbidNumbers.Contains(item.Value))
                {
                    result.needAllocate = false;
                    string message = string.Format(ResManager.LoadKDString("物料编码{0}在当前主业务组织下已存在，但状态为【禁用】，无法粘贴。", "002002000021876", SubSystemType.BOS, new object[0]), item.Value);
                    if (!result.dicErrorMessages.ContainsKey(item.Key)) result.dicErrorMessages.Add(item.Key, message);
                }
                if (checkInfos.DestOrgNotAuditNumbers.Contains(item.Value))
                {
                    result.needAllocate = false;
                    string message = string.Format(ResManager.LoadKDString("物料编码{0}在当前业务组织下已存在，但单据状态不是【已审核】，无法粘贴。", "002002000021877", SubSystemType.BOS, new object[0]), item.Value);
                    if (!result.dicErrorMessages.ContainsKey(item.Key)) result.dicErrorMessages.Add(item.Key, message);
                }
            }
            // Any status error stops here with needAllocate false and the collected messages.
            if (result.dicErrorMessages.Count > 0)
            {
                return result;
            }
            // A requested number with no normal source record is reported as not existing, whether
            // it is absent or present only as a copy. Example: for input {"M1","M2"} with only M1
            // normal at source, the key for M2 is reported.
            List<string> notExistNumbers = GetNotExistMaterialNumbers(checkInfos.SourceOrgNormalNumbers, materialNumbers);
            if (notExistNumbers.Count > 0)
            {
                result.needAllocate = false;
                foreach (KeyValuePair<string, string> item in dicMaterialNumbers)
                {
                    if (notExistNumbers.Contains(item.Value))
                    {
                        string message = string.Format(ResManager.LoadKDString("物料编码{0}在系统中不存在", "002002000020075", SubSystemType.BOS, new object[0]), item.Value);
                        result.dicErrorMessages.Add(item.Key, message);
                    }
                }
                return result;
            }
            // RemoveAll drops every duplicate of the number, so a material already normal in
            // mainOrgId is not allocated again.
            if (checkInfos.DestOrgNormalNumbers.Count > 0)
            {
                foreach (string number in checkInfos.DestOrgNormalNumbers)
                {
                    if (materialNumbers.Contains(number))
                    {
                        materialNumbers.RemoveAll(n => n == number);
                    }
                }
            }
            // result is replaced by a fresh object, so earlier needAllocate assignments and the
            // error dictionary do not carry over; needAllocate is set true only when at least one
            // Id was collected.
            result = GetNeedAllocateMaterialIds(ctx, materialNumbers, materials);
            if (result.lstNeedAllocateMaterialIds.Count > 0)
            {
                result.needAllocate = true;
            }
            return result;
        }

        /// <summary>
        /// Returns the ids of organizations whose forbid status is "B"; each id is read as a 32-bit
        /// integer and widened to long.
        /// </summary>
        public List<long> GetForbidOrgIds(Context ctx)
        {
            List<long> orgIds = new List<long>();
            string sql = @"SELECT FORGID FROM T_ORG_ORGANIZATIONS 
            WHERE FFORBIDSTATUS='B'";
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    int orgId = reader.GetInt32(0);
                    orgIds.Add((long)orgId);
                }
            }
            return orgIds;
        }

        /// <summary>
        /// Writes one auto-allocation log header and then one locale row. The header has id seq,
        /// the run way, the base-data type and run status 'F', with both time columns set by the
        /// database's NOW(). The locale row, keyed by langSeq, points back at seq. The caller
        /// supplies both ids. The two statements run as separate DBUtils.Execute calls, and this
        /// method opens no transaction of its own.
        /// </summary>
        public void InsertAllocateLog(Context ctx, string baseId, int seq, int langSeq, string runWay)
        {
            string logSql = string.Format(@"INSERT INTO T_ORG_AUTOALLOCLOGINFO
                                        (FID,FSTARTTIME,FUSEDTIME,FRUNWAY,FRUNSTATUS,FOBJECTTYPEID) 
                                        VALUES({0},NOW(),NOW(),@FRUNWAY,'F',@FOBJECTTYPEID);", seq);
            List<SqlParam> logParams = new List<SqlParam>();
            logParams.Add(new SqlParam("@FRUNWAY", KDDbType.AnsiString, runWay));
            logParams.Add(new SqlParam("@FOBJECTTYPEID", KDDbType.AnsiString, baseId));
            string langSql = string.Format("INSERT INTO T_ORG_AUTOALLOCLOGINFO_L(FPKID,FID,FLOCALEID) VALUES({0},{1},2052);", langSeq, seq);
            DBUtils.Execute(ctx, logSql, logParams);
            DBUtils.Execute(ctx, langSql);
        }

        /// <summary>
        /// Returns the distinct ids among pkIds that appear as FSourceId for this form in the
        /// form's allocation table. When the form names no table, T_ORG_BASEDATAALLOCATEENTRY is
        /// used. The result tells which of the given records have been allocated out. Example:
        /// pkIds {"1","2"} with only source 1 recorded returns {"1"}.
        /// </summary>
        public object[] GetAllocatedRecordFSourceId(Context ctx, BusinessInfo info, object[] pkIds)
        {
            string tableName = info.GetForm().AllocateTableName;
            string formId = info.GetForm().Id;
            if (pkIds.Count() == 0)
            {
                return new object[0];
            }
            // Fewer than 30 ids are inlined into an IN list with single quotes doubled; 30 or more
            // are de-duplicated and passed as a table parameter matched through EXISTS.
            if (pkIds.Count() < 30)
            {
                if (string.IsNullOrWhiteSpace(tableName))
                {
                    tableName = "T_ORG_BASEDATAALLOCATEENTRY";
                }
                string sql = string.Format("SELECT DISTINCT FSourceId FROM {0} WHERE FFormId='{1}' and FSourceId in ('{2}')", tableName, formId,
                    string.Join("','", pkIds.Select(id => Convert.ToString(id).Replace("'", "''"))));
                IEnumerable<string> sourceIds = DBUtils.ExecuteEnumerable(ctx, sql, CommandType.Text, new SqlParam[0]).Select(obj => obj.GetString(0));
                return sourceIds.ToArray<object>();
            }
            string[] ids = DataManagerUtils.ToArray<string>(pkIds.Distinct());
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, ids));
            paramList.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));
            string cardinalitySql = StringUtils.GetSqlWithCardinality(ids.Count(), "@IDS", 2, false);
            HashSet<string> result = new HashSet<string>();
            // The table-name fallback is applied again here because the earlier assignment happens
            // only inside the small-list branch.
            string querySql = string.Format("SELECT DISTINCT FSourceId FROM {0} T0 WHERE EXISTS (" + cardinalitySql + " WHERE b.FID=T0.FSourceId) and FFORMID = @FFORMID ", string.IsNullOrWhiteSpace(tableName) ? "T_ORG_BASEDATAALLOCATEENTRY" : tableName);
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, querySql, paramList))
            {
                while (reader.Read())
                {
                    string sourceId = reader["FSourceId"].ToString();
                    // Empty ids are skipped, and the HashSet keeps each id once.
                    if (!string.IsNullOrEmpty(sourceId) && !result.Contains(sourceId))
                    {
                        result.Add(sourceId);
                    }
                }
                reader.Close();
            }
            return result.ToArray();
        }

        /// <summary>
        /// Mirrors GetAllocatedRecordFSourceId but matches on FDestId, returning which of the given
        /// ids are recorded as allocation destinations for this form; it uses the same 30-id split
        /// and table fallback.
        /// </summary>
        public object[] GetAllocatedRecordFDesteId(Context ctx, BusinessInfo info, object[] pkIds)
        {
            string tableName = info.GetForm().AllocateTableName;
            string formId = info.GetForm().Id;
            if (pkIds.Count() == 0)
            {
                return new object[0];
            }
            if (pkIds.Count() < 30)
            {
                if (string.IsNullOrWhiteSpace(tableName))
                {
                    tableName = "T_ORG_BASEDATAALLOCATEENTRY";
                }
                string sql = string.Format("SELECT DISTINCT FDestId FROM {0} WHERE FFormId='{1}' and FDestId in ('{2}')", tableName, formId,
                    string.Join("','", pkIds.Select(id => Convert.ToString(id).Replace("'", "''"))));
                IEnumerable<string> destIds = DBUtils.ExecuteEnumerable(ctx, sql, CommandType.Text, new SqlParam[0]).Select(obj => obj.GetString(0));
                return destIds.ToArray<object>();
            }
            string[] ids = DataManagerUtils.ToArray<string>(pkIds.Distinct());
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, ids));
            paramList.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));
            string cardinalitySql = StringUtils.GetSqlWithCardinality(ids.Count(), "@IDS", 2, false);
            HashSet<string> result = new HashSet<string>();
            // As in the source-id query, the fallback table name is chosen inline because the
            // earlier assignment ran only for small lists.
            string querySql = string.Format("SELECT DISTINCT FDestId FROM {0} T0 WHERE EXISTS (" + cardinalitySql + " WHERE b.FID=T0.FDestId) and FFORMID = @FFORMID ", string.IsNullOrWhiteSpace(tableName) ? "T_ORG_BASEDATAALLOCATEENTRY" : tableName);
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, querySql, paramList))
            {
                while (reader.Read())
                {
                    string destId = reader["FDestId"].ToString();
                    // Empty destination ids are skipped, and the HashSet keeps each id once.
                    if (!string.IsNullOrEmpty(destId) && !result.Contains(destId))
                    {
                        result.Add(destId);
                    }
                }
                reader.Close();
            }
            return result.ToArray();
        }
    }
}

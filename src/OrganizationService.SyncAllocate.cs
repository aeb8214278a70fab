/*
 * Keeps base-data allocation between organizations in step and manages the scheduled job that runs
 * automatic allocation plans. Plan start and stop write or delete three schedule rows keyed by a
 * string built from the plan id. Most sync, allocation and plan entry points pass their input, a
 * task tag and an argument string to SubmitBackAppTest. The query helpers read
 * T_ORG_BASEDATAALLOCATEENTRY, where each row links a source record (FSourceId) to the record
 * allocated from it (FDestId) for one form. The remaining queries read the organization tree in
 * T_ORG_ORGANIZATIONS.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Core.BaseService;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Computing;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 自动分配服务接口实现
    /// </summary>
    public partial class OrganizationService : IOrganizationService, IComputeTaskExecutor, IScheduleService
    {
        #region 启动、停止作业
        /// <summary>
        /// Registers the plan with the scheduler: it reads the plan's cycle, clears any earlier
        /// schedule for the plan, then writes the schedule, its type and its localized name.
        /// </summary>
        public void StartAutoAllocatePlan(Context ctx, long planPKID)
        {
            // Stays 0 when the plan row is missing, so the guard below also covers an unknown
            // planPKID.
            long cycleId = 0;
            using (var rd = DBUtils.ExecuteReader(ctx, "SELECT FALLOCATECYCLE FROM T_ORG_AUTOALLOCATEPLAN WHERE FID = @FID", new SqlParam("@FID", KDDbType.Int64, planPKID)))
            {
                if (rd.Read())
                {
                    cycleId = Convert.ToInt64(rd[0]);
                }
            }
            // A plan with no cycle gets no schedule, and any rows from an earlier start are left
            // in place.
            if (cycleId == 0)
                return;
            // 禁用调度计划
            string formId = string.Format("ORG_AUTOALLOCATEPLAN_{0}", planPKID);
            // Deleting first makes a restart replace the plan's schedule rather than add a second
            // one, because all three tables are keyed by the same formId (plan 1001 gives
            // "ORG_AUTOALLOCATEPLAN_1001").
            string sql1 = "delete from t_bas_scheduleinfo where FSCHEDULEID = @FSCHEDULEID";
            string sql2 = "delete from T_BAS_SCHEDULETYPE where FSCHEDULETYPEID = @FSCHEDULETYPEID";
            string sql3 = "delete from T_BAS_SCHEDULETYPE_L where FSCHEDULETYPEID = @FSCHEDULETYPEID";
            DBUtils.Execute(ctx, sql1, new SqlParam("@FSCHEDULEID", KDDbType.AnsiString, formId));
            DBUtils.Execute(ctx, sql2, new SqlParam("@FSCHEDULETYPEID", KDDbType.AnsiString, formId));
            DBUtils.Execute(ctx, sql3, new SqlParam("@FSCHEDULETYPEID", KDDbType.AnsiString, formId));


            // The cycle is loaded through its form metadata so its fields can be read by key from
            // a DynamicObject.
            Kingdee.BOS.Contracts.IMetaDataService mService = new MetaDataService();
            FormMetadata meta = mService.Load(ctx, "BAS_ALLOCATECPLANCYCLE", true) as FormMetadata;
            Kingdee.BOS.Contracts.IViewService viewService = new ViewService();
            DynamicObject cycleObj = viewService.LoadSingle(ctx, cycleId, meta.BusinessInfo.GetDynamicObjectType());
            DateTime? fromTime = cycleObj["BEGINTIME"] as DateTime?;
            DateTime? toTime = cycleObj["ENDTIME"] as DateTime?;
            string unit = cycleObj["UNIT"] as string;
            DateTime? time = cycleObj["EXECUTETIME"] as DateTime?;
            // Only the first row of the WARNCYCLEDAY entry is read; its Day value becomes the
            // execution interval, counted in the unit read from UNIT.
            long cyclenum = Convert.ToInt64((cycleObj["WARNCYCLEDAY"] as DynamicObjectCollection)[0]["Day"]);
            // The begin, end and execute times can be null if the cycle leaves them empty, and
            // they are passed through as they are.
            List<SqlParam> paras = new List<SqlParam>()
                    {
                        new SqlParam("@FSCHEDULEID",KDDbType.AnsiString,formId),
                        new SqlParam("@FSCHEDULETYPEID",KDDbType.AnsiString,formId),
                        new SqlParam("@FEXECUTEINTERVAL",KDDbType.Int64,cyclenum),
                        new SqlParam("@FEXECUTEINTERVALUNIT",KDDbType.AnsiString,unit),
                        new SqlParam("@FEXECUTETIME",KDDbType.DateTime,time),
                        new SqlParam("@FBEGINTIME",KDDbType.DateTime,fromTime),
                        new SqlParam("@FENDTIME",KDDbType.DateTime,toTime),
                        new SqlParam("@FISSYSPRESET",KDDbType.AnsiString,"1")//设置为系统内置
                    };
            //插入作业调度
            string sql4 = @"INSERT INTO t_bas_scheduleinfo(
                        FSCHEDULEID,
                        FSCHEDULETYPEID,
                        FEXECUTEINTERVAL,
                        FEXECUTEINTERVALUNIT,
                        FEXECUTETIME,
                        FBEGINTIME,
                        FENDTIME,
                        FISASYNCJOB,                        
                        FSTATUS,
                        FCREATETIME,
                        FCREATEUSERID,
                        FISAUTOEXECUTE,
                        FISSYSPRESET
                        ) 
                        VALUES (
                        @FSCHEDULEID,
                        @FSCHEDULETYPEID,
                        @FEXECUTEINTERVAL,
                        @FEXECUTEINTERVALUNIT,
                        @FEXECUTETIME,
                        @FBEGINTIME,
                        @FENDTIME,
                        '0',
                        '0',
                        GETDATE(),
                        16394,
                        '1',
                        @FISSYSPRESET) ;";
            // The schedule type names this class as the one to run, which is why
            // OrganizationService also implements IScheduleService.
            string sql5 = @"INSERT INTO T_BAS_SCHEDULETYPE(FSCHEDULETYPEID,FSCHEDULECLASS,FCREATETIME,FCREATEUSERID) VALUES (@FSCHEDULETYPEID,'Kingdee.BOS.App.Core.OrganizationService,Kingdee.BOS.App.Core',{ts'1993-08-08  00:00:00'},16394) ;";
            string name1 = ResManager.LoadKDString("基础资料自动分配计划", "002002030029612", SubSystemType.BOS);
            string sql6 = @"INSERT INTO T_BAS_SCHEDULETYPE_L(FPKID,FSCHEDULETYPEID,FNAME, FDESCRIPTION,FLOCALEID) VALUES (newid(), @FSCHEDULETYPEID, @FNAME,N' ',2052) ;";
            //作业计划保存成功，启用作业
            DBUtils.Execute(ctx, sql4, paras);
            // The type row goes in after the schedule info row and before its localized name row,
            // all under the same formId key.
            DBUtils.Execute(ctx, sql5, new SqlParam("@FSCHEDULETYPEID", KDDbType.AnsiString, formId));
            List<SqlParam> nameParas = new List<SqlParam>()
                    {
                        new SqlParam("@FSCHEDULETYPEID",KDDbType.AnsiString,formId),
                        new SqlParam("@FNAME",KDDbType.String,name1)
                    };
            DBUtils.Execute(ctx, sql6, nameParas);
        }
        /// <summary>
        /// Removes the same three rows that StartAutoAllocatePlan writes. It does not look up the
        /// plan, so calling it for a plan that never started just deletes nothing.
        /// </summary>
        public void StopAutoAllocatePlan(Context ctx, long planPKID)
        {
            // 禁用调度计划
            string formId = string.Format("ORG_AUTOALLOCATEPLAN_{0}", planPKID);
            DBUtils.Execute(ctx, "delete from t_bas_scheduleinfo where FSCHEDULEID = @FSCHEDULEID", new SqlParam("@FSCHEDULEID", KDDbType.AnsiString, formId));
            DBUtils.Execute(ctx, "delete from T_BAS_SCHEDULETYPE where FSCHEDULETYPEID = @FSCHEDULETYPEID", new SqlParam("@FSCHEDULETYPEID", KDDbType.AnsiString, formId));
            DBUtils.Execute(ctx, "delete from T_BAS_SCHEDULETYPE_L where FSCHEDULETYPEID = @FSCHEDULETYPEID", new SqlParam("@FSCHEDULETYPEID", KDDbType.AnsiString, formId));
        }
        #endregion 启动、停止作业


        /// <summary>
        /// 复制生成组织后分配
        /// </summary>
        /// <param name="isAutoSubmit">是否自动提交新建的组织数据。如果此参数为true，则分配下去的组织数据都会提交</param>
        public void AllocateAfterCopyOrg(Context ctx, DynamicObject orgEntry, bool isAutoSubmit)
        {

            // Only the first control-policy row is used, both to decide whether to run and to name
            // the task.
            DynamicObjectCollection dyCol = orgEntry["BDCtrlPolicy"] as DynamicObjectCollection;
            if (dyCol.Count == 0 || dyCol[0]["TargetOrgID"] == null)
                return;
            // The target organization's LocaleValue name is cast to string, and that string
            // becomes the task name.
            string name = (string)((dyCol[0]["TargetOrgID"] as DynamicObject)["Name"] as LocaleValue);
            // Whether the allocated data is submitted is passed as the argument "autoSubmit" or an
            // empty string.
            SubmitBackAppTest(ctx, orgEntry, name, allocateAfterCopyOrg, isAutoSubmit ? "autoSubmit" : "");
        }
        #region 单张同步数据
        /// <summary>
        /// 单张同步数据
        /// </summary>
        public string SyncAllocateInfo(Context ctx, DynamicObject sourceObj, string name, string formId)
        {
            // The form id goes through as the task argument, next to the syncAllocateInfo tag.
            return SubmitBackAppTest(ctx, sourceObj, name, syncAllocateInfo, formId);
        }

        #endregion 单张同步数据
        /// <summary>
        /// 同步数据
        /// </summary>
        public string SyncAllocateInfos(Context ctx, object[] ids, string name, string formId)
        {
            // Same as the single-record sync, except the ids array is handed over in place of a
            // loaded object.
            return SubmitBackAppTest(ctx, ids, name, syncAllocateInfos, formId);
        }

        public string SyncAllocateInfosPart(Context ctx, object[] ids, string formId, HashSet<string> destIds)
        {
            // Unlike the other sync entry points, this runs the update right away on this thread,
            // stamped with the current time, and then always returns an empty string.
            SyncAllocateInfo pt = new SyncAllocateInfo();
            pt.UpdateAllocateTablePart(ids, destIds, formId, ctx, System.DateTime.Now);
            return "";
        }

        public string SyncAllocateStatus(Context ctx, DynamicObject sourceObj, string name, string opType, string formId)
        {
            // The form id and operation type share one argument, joined by ';' ("X" and "Y" give
            // "X;Y"), so the receiver must split on ';'.
            return SubmitBackAppTest(ctx, sourceObj, name, syncAllocateStatus, (formId + ";" + opType));
        }

        /// <summary>
        /// Reports whether any allocation row exists whose source is one of the ids for this form.
        /// When isSave is false, the match also has to reach a forbidden target-org entry under a
        /// control policy for this form whose creating org is the row's source org.
        /// </summary>
        public bool HasNeedSyncAllocateData(Context ctx, string[] ids, string formId, bool isSave)
        {
            // Duplicates are removed before the ids become a table-valued parameter, and the
            // cardinality hint below counts the same deduplicated array.
            string[] localIds = ids.Distinct().ToArray();
            List<SqlParam> paras = new List<SqlParam>();
            paras.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, localIds));
            paras.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));

            // Builds the row source over @IDS that the EXISTS clause filters as b.FID.
            string strSQL = StringUtils.GetSqlWithCardinality(localIds.Count(), "@IDS", 2);
            string existSql = string.Format("select top 1 1 from {0} T0 where EXISTS (" + strSQL + " WHERE b.FID=T0.FSourceId) and FFORMID = @FFORMID ", "T_ORG_BASEDATAALLOCATEENTRY");
            // Joining T_ORG_BDCtrlTOrgEntry on FISFORBIDDEN='1' keeps only allocations whose
            // destination org is forbidden under a matching policy.
            if (isSave == false)
            {
                existSql = string.Format(@"SELECT top 1 1 FROM 
                (
                select FEntryId,FSourceId,FDestId, FHeadSourceId,FTABLENAME,FSOURCEORGID,FDESTORGID from {0} T0 
                where EXISTS (" + strSQL + @" WHERE B.FID=T0.FSourceId) and FFORMID = @FFORMID 
                ) R JOIN T_ORG_BDCtrlTOrgEntry CO ON CO.FTARGETORGID=R.FDESTORGID AND CO.FISFORBIDDEN='1' JOIN T_ORG_BDCtrlPolicy CP 
                ON CO.FPOLICYID=CP.FPOLICYID  AND CP.FBASEDATATYPEID=@FFORMID AND CP.FCREATEORGID=R.FSOURCEORGID   ", "T_ORG_BASEDATAALLOCATEENTRY");
            }
            // "top 1 1" stops at the first match, so only whether a row exists is read.
            using (var reader = DBUtils.ExecuteReader(ctx, existSql, paras))
            {
                if (reader.Read())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the ids that are allocation sources for this form, minus any that also appear as
        /// a destination. For example, ids {A,B} with sources {A,B} and destinations {B} return
        /// {A}, and an error is logged for B.
        /// </summary>
        public HashSet<string> GetSyncAllocateData(Context ctx, string[] ids, string formId)
        {
            string[] localIds = ids.Distinct().ToArray();
            List<SqlParam> paras = new List<SqlParam>();
            paras.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, localIds));
            paras.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));

            string strSQL = StringUtils.GetSqlWithCardinality(localIds.Count(), "@IDS", 2);

            // Both lookups use the raw ids, and each helper picks its own query shape from the
            // count.
            HashSet<string> sourceIds = GetSourceId(ctx, ids, formId);
            HashSet<string> destIds = GetDestId(ctx, ids, formId);
            HashSet<string> hashSet = new HashSet<string>();
            // Despite the loop variable's name, each value here is a source id.
            foreach (string destId in sourceIds)
            {
                if (destIds.Contains(destId)) {
                    string logStr = string.Format("系统不允许分配传递，请检查{0}表，删除FSourceId为{1}的数据，因为{1}已经作为FDestId出现", "T_ORG_BASEDATAALLOCATEENTRY", destId);
                    Logger.Error("Kingdee.BOS.App.Core.OrganizationService GetSyncAllocateData方法", logStr);
                    // An id that is both a source and a destination is logged and skipped instead
                    // of thrown, so the other ids still go on.
                    continue;
                }
                hashSet.Add(destId);
            }
            return hashSet;
        }

        private static string AddIdParams(string[] ids, List<SqlParam> paras)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < ids.Length; i++)
            {
                string paramName = "@ID" + i;
                names.Add(paramName);
                paras.Add(new SqlParam(paramName, KDDbType.AnsiString, ids[i]));
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// Returns the ids that occur as FSourceId for this form. The query shape depends on the
        /// count: one id uses a single parameter, 2 to 29 use one parameter each in an IN list, and
        /// 30 or more use a deduplicated table-valued parameter.
        /// </summary>
        private HashSet<string> GetSourceId(Context ctx, string[] ids, string formId)
        {
            HashSet<string> result = new HashSet<string>();

            List<SqlParam> paras = new List<SqlParam>();
            string strSQL = string.Empty;
            int count = ids.Count();
            if (count < 30)
            {
                if (count == 1)
                {
                    string id = ObjectUtils.Object2String(ids[0]);
                    paras.Add(new SqlParam("@IDS", KDDbType.AnsiString, id));
                    paras.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));
                    strSQL = string.Format("SELECT DISTINCT FSourceId FROM {0} T0 WHERE T0.FSourceId=@IDS and FFORMID = @FFORMID ", "T_ORG_BASEDATAALLOCATEENTRY");
                }
                else
                {
                    string id = AddIdParams(ids, paras);
                    paras.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));
                    strSQL = string.Format("SELECT DISTINCT FSourceId FROM {0} T0 WHERE T0.FSourceId in ({1}) and FFORMID = @FFORMID ", "T_ORG_BASEDATAALLOCATEENTRY", id);
                }
            }
            else
            {
                // Only this branch removes duplicates; in the IN-list branch a repeated id just
                // repeats in the list, and DISTINCT keeps the result unaffected.
                string[] localIds = ids.Distinct().ToArray();

                paras.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, localIds));
                paras.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));
                string sqlWithCardinality = StringUtils.GetSqlWithCardinality(localIds.Count(), "@IDS", 2);
                strSQL = string.Format("SELECT DISTINCT FSourceId FROM {0} T0 WHERE EXISTS (" + sqlWithCardinality + " WHERE b.FID=T0.FSourceId) and FFORMID = @FFORMID ", "T_ORG_BASEDATAALLOCATEENTRY");
            }
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, paras))
            {

                while (reader.Read())
                {
                    string sourceId = reader["FSourceId"].ToString();
                    // Empty values are dropped; the Contains check only repeats what HashSet.Add
                    // already does.
                    if (!string.IsNullOrEmpty(sourceId) && !result.Contains(sourceId))
                    {
                        result.Add(sourceId);
                    }
                }
                reader.Close();
            }
            return result;
        }

        /// <summary>
        /// Mirrors GetSourceId but matches and returns FDestId, with the same three query shapes
        /// chosen by the id count.
        /// </summary>
        private HashSet<string> GetDestId(Context ctx, string[] ids, string formId)
        {
            HashSet<string> result = new HashSet<string>();
            List<SqlParam> paras = new List<SqlParam>();
            string strSQL = string.Empty;
            int count = ids.Count();
            if (count < 30)
            {
                if (count == 1)
                {
                    string id = ObjectUtils.Object2String(ids[0]);
                    paras.Add(new SqlParam("@IDS", KDDbType.AnsiString, id));
                    paras.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));
                    strSQL = string.Format("SELECT DISTINCT FDestId FROM {0} T0 WHERE T0.FDestId=@IDS and FFORMID = @FFORMID ", "T_ORG_BASEDATAALLOCATEENTRY");
                }
                else
                {
                    string id = AddIdParams(ids, paras);
                    paras.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));
                    strSQL = string.Format("SELECT DISTINCT FDestId FROM {0} T0 WHERE T0.FDestId in ( {1} ) and FFORMID = @FFORMID ", "T_ORG_BASEDATAALLOCATEENTRY", id);
                }
            }
            else
            {
                string[] localIds = ids.Distinct().ToArray();

                paras.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, localIds));
                paras.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));
                string sqlWithCardinality = StringUtils.GetSqlWithCardinality(localIds.Count(), "@IDS", 2);
                strSQL = string.Format("SELECT DISTINCT FDestId FROM {0} T0 WHERE EXISTS (" + sqlWithCardinality + " WHERE b.FID=T0.FDestId) and FFORMID = @FFORMID ", "T_ORG_BASEDATAALLOCATEENTRY");
            }
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSQL, paras))
            {
                while (reader.Read())
                {
                    // Each value read here is a destination id, despite the variable's name.
                    string sourceId = reader["FDestId"].ToString();
                    if (!string.IsNullOrEmpty(sourceId) && !result.Contains(sourceId))
                    {
                        result.Add(sourceId);
                    }
                }
                reader.Close();
            }
            return result;
        }

        /// <summary>
        /// Gives every destination id allocated from the given source ids for this form, without
        /// duplicates and without empty values.
        /// </summary>
        public HashSet<string> GetSyncAllocateDestIds(Context ctx, string[] ids, string formId)
        {
            string[] localIds = ids.Distinct().ToArray();
            List<SqlParam> paras = new List<SqlParam>();
            paras.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, localIds));
            paras.Add(new SqlParam("@FFORMID", KDDbType.AnsiString, formId));

            string strSQL = StringUtils.GetSqlWithCardinality(localIds.Count(), "@IDS", 2);
            HashSet<string> selectIds = new HashSet<string>();

            string existSql = string.Format("SELECT DISTINCT FDestId FROM {0} T0 WHERE EXISTS (" + strSQL + " WHERE b.FID=T0.FSourceId) and FFORMID = @FFORMID ", "T_ORG_BASEDATAALLOCATEENTRY");
            using (var reader = DBUtils.ExecuteReader(ctx, existSql, paras))
            {
                while (reader.Read())
                {
                    string destId = reader["FDestId"].ToString();
                    if (!string.IsNullOrEmpty(destId) && !selectIds.Contains(destId))
                    {
                        selectIds.Add(destId);
                    }
                }
                reader.Close();
            }
            return selectIds;
        }

        public string SyncAllocateStatuses(Context ctx, object[] ids, string name, string opType, string formId)
        {
            // Batch form of SyncAllocateStatus; it packs the same "formId;opType" argument.
            return SubmitBackAppTest(ctx, ids, name, syncAllocateStatuses, (formId + ";" + opType));
        }

        /// <summary>
        /// 获取在创建组织下的数据
        /// </summary>
        public DynamicObject[] GetDataInCreateOrg(Context ctx, BusinessInfo businessInfo, int[] masterIds)
        {
            // Both org field keys are needed because the filter below compares the create-org
            // field with the use-org field, which keeps only records still held by the
            // organization that created them.
            Form form = businessInfo.GetForm();
            if (string.IsNullOrWhiteSpace(form.CreateOrgFieldKey))
            {
                throw new Exception(ResManager.LoadKDString("请在元数据中配置创建组织！", "002002000003396", SubSystemType.BOS));
            }
            if (string.IsNullOrWhiteSpace(form.UseOrgFieldKey))
            {
                throw new Exception(ResManager.LoadKDString("请在元数据中配置使用组织！", "002002000003397", SubSystemType.BOS));
            }
            string tableName = businessInfo.RootTable.Entity.TableName;
            IViewService service = ServiceHelper.GetService<IViewService>();
            QueryBuilderParemeter parame = new QueryBuilderParemeter()
            {
                BusinessInfo = businessInfo,
                TableName = tableName,
                FormId = form.Id
            };


            // The master ids go in as an int table-valued parameter that is joined as B on the
            // form's master key. The cardinality hint counts distinct ids, while the parameter
            // gets the array as passed.
            string sqlWithCardinality = StringUtils.GetSqlWithCardinality(masterIds.Distinct().Count(), "@FID", 1, true);
            parame.ExtJoinTables.Add(new ExtJoinTableDescription
            {
                TableName = sqlWithCardinality,
                TableNameAs = "B",
                FieldName = "FID",
                ScourceKey = form.MasterPKFieldName
            });
            // The filter is written with field keys, which the query builder maps to columns.
            parame.FilterClauseWihtKey = string.Format(" {0} = {1} ", form.CreateOrgFieldKey, form.UseOrgFieldKey);
            parame.SqlParams.Add(new SqlParam("@FID", KDDbType.udt_inttable, masterIds));
            // The rows come from LoadFromCache, typed by the form's dynamic object type.
            return service.LoadFromCache(ctx, businessInfo.GetDynamicObjectType(), parame);
        }
        /// <summary>
        /// 获取在创建组织下的数据
        /// </summary>
        public DynamicObject[] GetDataInCreateOrg(Context ctx, BusinessInfo businessInfo, string[] masterIds)
        {
            Form form = businessInfo.GetForm();
            if (string.IsNullOrWhiteSpace(form.CreateOrgFieldKey))
            {
                throw new Exception(ResManager.LoadKDString("请在元数据中配置创建组织！", "002002000003396", SubSystemType.BOS));
            }
            if (string.IsNullOrWhiteSpace(form.UseOrgFieldKey))
            {
                throw new Exception(ResManager.LoadKDString("请在元数据中配置使用组织！", "002002000003397", SubSystemType.BOS));
            }
            string tableName = businessInfo.RootTable.Entity.TableName;
            IViewService service = ServiceHelper.GetService<IViewService>();
            QueryBuilderParemeter parame = new QueryBuilderParemeter()
            {
                BusinessInfo = businessInfo,
                TableName = tableName,
                FormId = form.Id
            };


            string sqlWithCardinality = StringUtils.GetSqlWithCardinality(masterIds.Distinct().Count(), "@FID", 2, true);
            parame.ExtJoinTables.Add(new ExtJoinTableDescription
            {
                TableName = sqlWithCardinality,
                TableNameAs = "B",
                FieldName = "FID",
                ScourceKey = form.MasterPKFieldName
            });
            parame.FilterClauseWihtKey = string.Format(" {0} = {1} ", form.CreateOrgFieldKey, form.UseOrgFieldKey);
            parame.SqlParams.Add(new SqlParam("@FID", KDDbType.udt_varchartable, masterIds.Distinct().ToArray()));
            return service.LoadFromCache(ctx, businessInfo.GetDynamicObjectType(), parame);
        }
        #region 定时服务相关接口
        /// <summary>
        /// The plan's localized Name is cast to string and used as the task name, and the planType
        /// task tag is passed with an empty argument.
        /// </summary>
        public void ExcuteAutoAllocatePlan(Context ctx, DynamicObject planDObj)
        {
            string planName = (string)(planDObj["Name"] as LocaleValue);
            SubmitBackAppTest(ctx, planDObj, planName, planType, "");
        }

        #endregion 定时服务相关接口

        #region 组织机构

        /// <summary>
        /// 过滤有子组织的组织
        /// </summary>
        public List<long> FilterOrgsHasSubOrg(Context ctx, long[] orgId)
        {
            //获取sql语句
            string tableRelation = StringUtils.GetSqlWithCardinality(orgId.Distinct().Count(), "@FPARENTID", 1);
            // Only enabled children (status 'A') are counted, and a parent is returned when
            // it has at least one of them.
            string sql = @" SELECT FPARENTID FROM T_ORG_ORGANIZATIONS WHERE EXISTS ( " + tableRelation + @"  WHERE b.FID=FPARENTID) AND FForbidStatus = 'A' GROUP BY FPARENTID HAVING COUNT (*) > 0";
            List<long> result = new List<long>();
            // The parameter gets the full array, duplicates included, while the cardinality hint
            // above counts distinct ids; each parent comes back at most once because of the GROUP
            // BY.
            using (var rd = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FPARENTID", KDDbType.udt_inttable, orgId.ToArray())))
            {
                while (rd.Read())
                {
                    result.Add(Convert.ToInt64(rd[0]));
                }
                rd.Close();
            }
            return result;
        }

        /// <summary>
        /// Despite its name, the query returns the children of the given orgs, not the orgs
        /// themselves. Rows are grouped by each child's own FORGID, not by the parent it was found
        /// under.
        /// </summary>
        public Dictionary<long, List<DynamicObject>> ObtainOrgsAndSubOrgsName(Context ctx, long[] orgId)
        {
            string tableRelation = StringUtils.GetSqlWithCardinality(orgId.Distinct().Count(), "@FORGID", 1);
            // The LEFT JOIN keeps children with no name in the user's locale, and their Name comes
            // back null.
            string sql = @" SELECT T.FORGID AS OrgId, T_L.FNAME AS Name FROM T_ORG_ORGANIZATIONS T LEFT JOIN T_ORG_ORGANIZATIONS_L T_L ON T.FORGID = T_L.FORGID AND T_L.FLOCALEID = @FLOCALEID WHERE EXISTS ( " + tableRelation + @" WHERE b.FID=FPARENTID)";
            List<SqlParam> paras = new List<SqlParam>();
            paras.Add(new SqlParam("@FLOCALEID", KDDbType.Int64, ctx.UserLocale.LCID));
            paras.Add(new SqlParam("@FORGID", KDDbType.udt_inttable, orgId.ToArray()));
            DynamicObjectCollection data = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, paras.ToArray());
            Dictionary<long, List<DynamicObject>> dic = new Dictionary<long, List<DynamicObject>>();
            // Each row's OrgId picks or creates its bucket, so the order of entries inside a list
            // follows the query's row order.
            foreach (DynamicObject item in data)
            {
                long orgsId = Convert.ToInt64(item["OrgId"]);
                List<DynamicObject> list;
                if (dic.TryGetValue(orgsId, out list) == false)
                {
                    list = new List<DynamicObject>();
                    dic.Add(orgsId, list);
                }
                list.Add(item);
            }
            return dic;
        }
        #endregion 组织机构
    }
}

/*
 * Writes base-data allocation and synchronization logs into a header table
 * (T_ORG_AUTOALLOCLOGINFO), its 2052 locale row, and detail tables (T_ORG_AUTOALLOCLOGDETAIL and
 * its locale table). The staged sync flow works in three steps. First, the DataRow overload of
 * LogResult logs one pending 'I' detail row per target object and returns the header id. Next,
 * UpdateResult replaces those rows with outcomes and recomputes the header. Last,
 * UpdateTotalAllocateLogInfoAtLast can overwrite the final status and remark from totals. The
 * audit/unaudit flow (AllocateParameter overload) creates and finalises the header on the first
 * batch, then accumulates counts for later batches in the static alocatLogInfos dictionary keyed
 * by header id. The approval-center overload writes a finished header and its details in one call;
 * detail rows are staged in DataTables and bulk inserted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Metadata.Operation;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.DynamicForm;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// 基础资料分配日志
    /// </summary>
    public static class AllocateLogger
    {
        #region 分配日志新增
        /// <summary>
        /// Execution-type codes written to FEXCUTETYPE. The batch update of the audit path picks
        /// "1" for Allocate and "5" for Recovery, while callers of the DataRow overload pass the
        /// code themselves.
        /// </summary>
        public const string AllocateExcuteType = "1";
        public const string SyncDataExcuteType = "2";
        public const string SyncForbidExcuteType = "3";
        public const string SyncUnForbidExcuteType = "4";
        public const string CancelAllocateExcuteType = "5";


        /// <summary>
        /// 记录同步分配日志
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="baseId"></param>
        /// <param name="excuteType">见AllocateLogger的const</param>
        /// <param name="allocateCollection"></param>
        /// <param name="businessInfo"></param>
        public static long LogResult(Context ctx, string baseId, DataRow[] allocateCollection, BusinessInfo businessInfo, string excuteType)
        {
            // FDestId values go into a set so a target listed in several allocation rows is loaded
            // and logged once; rows with FDestId 101, 101, 102 give two ids and FSYNCCOUNT 2.
            var destIds = new HashSet<string>(); 
            foreach(var dr in allocateCollection)
            {
                var bid = dr["FDestId"].ToString();
                destIds.Add(bid);
            }
            var reader = new BusinessDataReader(ctx);
            var objs = reader.Load(destIds.ToArray(), businessInfo.GetDynamicObjectType(), true);
            // When none of the targets load, nothing is written and 0 is returned, so callers must
            // treat 0 as "no log" rather than as a header id.
            if (objs.Length == 0)
            {
                return 0;
            }

            var service = ServiceHelper.GetService<IDBService>();
            // The header must exist first because its id becomes FID on every detail row; the
            // returned id is the allocaLogId that UpdateResult needs later.
            var allocaLogId = InsertAllocLogInf(ctx, service, baseId, excuteType, destIds.Count);
            InsertAllocLogDetailPara(ctx, baseId, allocaLogId, service, objs, businessInfo);

            return allocaLogId;
        }

        /// <summary>
        /// Creates the header for the staged sync flow with status 'I', FUSEDTIME null and
        /// FISNOTIFY set to a single space. UpdateAllocLogInf replaces FISNOTIFY only while it
        /// still holds that space. Ids come from 64-bit sequences, unlike the other header inserts.
        /// </summary>
        private static long InsertAllocLogInf(Context ctx, IDBService dbSerive, string baseId, string excuteType, int destCount)
        {
            List<string> sqlCollection = new List<string>();
            long[] id = dbSerive.GetSequenceInt64(ctx, "T_ORG_AUTOALLOCLOGINFO", 1).ToArray();
            long[] localeId = dbSerive.GetSequenceInt64(ctx, "T_ORG_AUTOALLOCLOGINFO_L", 1).ToArray();
            // The object type id is matched case-insensitively against T_META_OBJECTTYPE and falls
            // back to a single space when no row matches. baseId and excuteType are spliced into
            // the SQL text, so their quotes are doubled first.
            string fieldVar = string.Format(@"insert into T_ORG_AUTOALLOCLOGINFO(FID,FSTARTTIME,FUSEDTIME,FRUNWAY,FRUNSTATUS,FOBJECTTYPEID, FEXCUTETYPE, FSYNCTIME, FSYNCCOUNT, FISNOTIFY) values({0},NOW(),NULL,'M','I',isnull((select top 1 FID from T_META_OBJECTTYPE where upper(FID) = upper('{1}')), ' '), '{2}',NOW(), {3}, ' ');", id[0], EscapeSqlText(baseId), EscapeSqlText(excuteType), destCount);
            // The header's locale row is always LCID 2052, which is the row every later remark
            // update targets.
            string listVar = string.Format(@"INSERT INTO T_ORG_AUTOALLOCLOGINFO_L(FPKID,FID,FLOCALEID) VALUES({0},{1},2052);", localeId[0], id[0]);
            sqlCollection.Add(fieldVar);
            sqlCollection.Add(listVar);
            dbSerive.ExecuteBatch(ctx, sqlCollection);
            return id[0];
        }

        /// <summary>
        /// Reads one field's value through the form metadata. It returns an empty string when the
        /// key is blank, the field or its dynamic property is absent, or the value is null, so
        /// callers can store the result directly.
        /// </summary>
        private static string GetFieldValue(DynamicObject dynamicObject, BusinessInfo businessInfo, string fieldKey)
        {
            if (string.IsNullOrWhiteSpace(fieldKey))
            {
                return "";
            }
            var field = businessInfo.GetField(fieldKey);
            if(field == null)
            {
                return "";
            }
            if(field.DynamicProperty == null)
            {
                return "";
            }
            var value = field.DynamicProperty.GetValue(dynamicObject);
            if (value == null)
            {
                return "";
            }
            return value.ToString();
        }

        /// <summary>
        /// Stages one pending detail row per loaded object, status 'I', with the object's name in
        /// the locale table. Sequence ids are reserved for exactly dataEntitys.Length rows, so
        /// id[i] and localeId[i] pair the two tables row by row.
        /// </summary>
        private static void InsertAllocLogDetailPara(Context ctx, string baseId, long allocaLogId, IDBService dbSerive, DynamicObject[] dataEntitys, BusinessInfo businessInfo)
        {
            if (dataEntitys.Length == 0)
            {
                Logger.Info("Mutli_Org", "not had result");
                return;
            }

            DataTable dtObj = GetALLOCLOGDETAILTable();
            DataTable dtObjL = GetALLOCLOGDETAIL_LTable();
            int[] id = dbSerive.GetSequenceInt32(ctx, "T_ORG_AUTOALLOCLOGDETAIL", dataEntitys.Length);
            int[] localeId = dbSerive.GetSequenceInt32(ctx, "T_ORG_AUTOALLOCLOGDETAIL_L", dataEntitys.Length);
            int i = 0;
            foreach(var data in dataEntitys)
            {
                DataRow dr = dtObj.NewRow();
                dtObj.Rows.Add(dr);
                dr["FID"] = allocaLogId;
                dr["FAUTOALLOCLOGDETAILID"] = id[i];
                // FDETAILOBJECTID holds the object's Id, the value DeleteSyncedDatas later matches
                // against the dest ids to remove these pending rows; FDETAILOBJECTTYPEID receives
                // the number-field value.
                dr["FDETAILOBJECTID"] = data["Id"];      
                dr["FDETAILSTATUS"] = "I";
                dr["FDETAILOBJECTTYPEID"] = GetFieldValue(data, businessInfo, businessInfo.GetForm().NumberFieldKey);
                // Organisation columns are Int64, so they fall back to 0 when the object has no
                // CreateOrgId_Id or UseOrgId_Id property.
                if (DynamicObjectUtils.Contains(data, "CreateOrgId_Id"))
                {
                    dr["FCREATEORGID"] = data["CreateOrgId_Id"];          
                }
                else
                {
                    dr["FCREATEORGID"] = 0;                                 
                }

                if (DynamicObjectUtils.Contains(data, "UseOrgId_Id"))
                {
                    dr["FALLOCATEORGID"] = data["UseOrgId_Id"];             
                }
                else
                {
                    dr["FALLOCATEORGID"] = 0;                               
                }

                var name = GetFieldValue(data, businessInfo, businessInfo.GetForm().NameFieldKey);

                DataRow drl = dtObjL.NewRow();
                dtObjL.Rows.Add(drl);
                drl["FPKID"] = localeId[i];
                drl["FAUTOALLOCLOGDETAILID"] = id[i];
                // The detail locale row uses the user's LCID, or 2052 when no user locale is set
                // or its LCID is 0.
                drl["FLOCALEID"] = ctx.UserLocale == null || ctx.UserLocale.LCID == 0 ? 2052 : ctx.UserLocale.LCID;
                drl["FDETAILOBJECTTYPENAME"] = name;

                i++;
            }

            
            if(i == 0)
            {
                return;
            }

            // The detail table is bulk inserted before its locale table.
            DBUtils.BulkInserts(ctx,dtObj);
            DBUtils.BulkInserts(ctx, dtObjL);
        }
        #endregion

        #region 生产
        public static void UpdateResult(IOperationResult result, Context ctx, string baseId, long allocaLogId, DateTime beginTime, int totleCount, Dictionary<int, BeforeSaveObject> indexobjecs, HashSet<string> destIds, DateTime? usedTime, int curIndex)
        {
            // Returns at once when no indexed objects were saved, leaving the header and its
            // pending 'I' rows as they are.
            if (indexobjecs == null || indexobjecs.Count <= 0)
            {
                return;
            }
            //查询设置参数是否记录功能
            var param = ServiceHelper.GetService<IUserParameterService>();
            // The "AutoAllocLogBackupCount" user parameter is a JSON object; each of the three
            // flags stays false when the parameter or its key is absent.
            var saveParam = param.Load(ctx, "AutoAllocLogBackupCount");
            var jsonParam = KDObjectConverter.DeserializeObject<JSONObject>(saveParam);
            var isRecordSuccess = false; //是否记录成功日志，默认：否
            var over5MinNotify = false;  //超5分钟后，异常消息通知，默认：否
            var exceptNotify = false;    //异常消息通知，默认：否
            if (jsonParam != null)
            {
                jsonParam.TryGetValue("isRecordSuccess", false, out isRecordSuccess);
                jsonParam.TryGetValue("over5MinNotify", false, out over5MinNotify);
                jsonParam.TryGetValue("exceptNotify", false, out exceptNotify);
            }
         
            var service = ServiceHelper.GetService<IDBService>();
            //只记录失败，如果成功也存
            UpdateAllocLogDetailPara(ctx, result, baseId, allocaLogId, service, indexobjecs, destIds, isRecordSuccess);
            UpdateAllocLogInf(ctx, result, service, baseId, allocaLogId, beginTime, totleCount, usedTime, over5MinNotify, exceptNotify, curIndex);
        }
        private static void UpdateAllocLogInf(Context ctx, IOperationResult result,  IDBService dbSerive, string baseId, long allocaLogId, DateTime beginTime, int totleCount, DateTime? usedTime, bool over5MinNotify, bool exceptNotify, int curIndex)
        {
            var param = new List<SqlParam>();
            param.Add(new SqlParam("@FID", KDDbType.Int64, allocaLogId));
            // Counts this log's detail rows still marked 'I'. Any left means some targets have not
            // been replaced by an outcome row yet.
            string excuteFormat = string.Format(@"SELECT count(1) FROM T_ORG_AUTOALLOCLOGDETAIL T0 WHERE FID = @FID and FDETAILSTATUS = 'I' ");
            var notSyncTotle = Convert.ToInt32(DBUtils.ExecuteDataSet(ctx, excuteFormat, param).Tables[0].Rows[0][0]);

            var isSuccessStatus = "F";
            //获取实际失败数
            var failureSet = new HashSet<int>();
            var failedNum = 0;
            foreach (var error in result.ValidationErrors)
            {
                if (!failureSet.Contains(error.DataEntityIndex))
                {
                    failureSet.Add(error.DataEntityIndex);
                    failedNum++;
                }
            }

            foreach (OperateResult p in result.OperateResult)
            {
                if (!p.SuccessStatus && !failureSet.Contains(p.DataEntityIndex))
                {
                    failureSet.Add(p.DataEntityIndex);
                    failedNum++;
                }
            }
            
            //实际成功数
            var sucessNum = curIndex - failedNum;
            // Status rule: S when nothing failed, P when something failed and the success count is
            // positive, otherwise F.
            if (failedNum == 0)
            {
                isSuccessStatus = "S";
            }
            else if (sucessNum > 0)
            {
                isSuccessStatus = "P";
            }

            // sTyte is written to FISNOTIFY. It is "1" by default and a space while rows are
            // pending, so a later batch can still set it. It becomes "0" when exceptNotify is on
            // and the status is P or F.
            var sTyte = "1";
            if (notSyncTotle > 0)
            {
                isSuccessStatus = "I";
                sTyte = " ";
            }
            if (isSuccessStatus == "P"
                || isSuccessStatus == "F")
            {
                if (exceptNotify)
                {
                    sTyte = "0";
                }
            }
            //超过5分钟
            if (over5MinNotify)
            {
                if(DateTime.Now.AddMinutes(-5) > beginTime)
                {
                    sTyte = "0";
                }
            }

            string summaryMess = "";
            // failedNum plus sucessNum equals curIndex, so the "no data" remark appears only when
            // curIndex is 0. Otherwise the remark shows totleCount as the total next to this
            // batch's success and failure counts.
            if (failedNum + sucessNum == 0)
            {
                summaryMess = ResManager.LoadKDString("没有可以同步的数据", "002002030029553", SubSystemType.SYS);
            }
            else
            {
                summaryMess = string.Format(ResManager.LoadKDString("一共同步{0}条，成功{1}条，失败{2}条", "002002030029513", SubSystemType.SYS), totleCount, sucessNum, failedNum);
            }
            // Every remark ends with the executing machine name and the context id.
            summaryMess += string.Format(ResManager.LoadKDString("。执行机器为{0},上下文ID为{1}", "002002030029759", SubSystemType.SYS), ctx.ComputerName, ctx.ContextId);
            
            // With usedTime, its time of day is added to the time since beginTime: beginTime two
            // minutes ago and usedTime at 00:03:00 give five minutes. FALLOCATEID stores the
            // current user id. FISNOTIFY changes only while it still holds a space, so a "0" or
            // "1" set earlier is kept.
            var exucteInfo = string.Format(@"update T_ORG_AUTOALLOCLOGINFO set FRUNWAY='{0}',FRUNSTATUS='{1}',FUSEDTIME=TO_DATE('{2}','yyyy-MM-dd hh:mm:ss'),FALLOCATEID={4}, FISNOTIFY = (case when FISNOTIFY = ' ' then '{5}' else FISNOTIFY end), FSYNCTIME = NOW() where FID={3};"
                , "M", isSuccessStatus, 
                usedTime != null ? GetTime((DateTime.Now - beginTime).Add(usedTime.Value - (Convert.ToDateTime(usedTime.Value.ToString("yyyy-MM-dd"))))) 
                : GetTime(DateTime.Now - beginTime), 
                allocaLogId, ctx.UserId, sTyte);
            // Only the 2052 locale row of the header gets the summary remark.
            var remarkInfo = string.Format(@"update T_ORG_AUTOALLOCLOGINFO_L set FREMARK='{0}' where FID={1} AND FLOCALEID=2052;"
                , EscapeSqlText(summaryMess), allocaLogId);
            List<string> sqlCollection = new List<string>();
            //更新基本信息
            sqlCollection.Add(exucteInfo);
            //更新备注
            sqlCollection.Add(remarkInfo);

            dbSerive.ExecuteBatch(ctx, sqlCollection);
        }

        private static void UpdateAllocLogDetailPara(Context ctx, IOperationResult result, string baseId, long allocaLogId, IDBService dbSerive, Dictionary<int, BeforeSaveObject> indexobjecs, HashSet<string> destIds, bool successObj)
        {
            // Deleting first, then inserting, replaces each target's pending row with its outcome
            // rows instead of adding beside it.
            DeleteSyncedDatas(ctx, allocaLogId, destIds);
            InsertAllocLogDetailPara(ctx, result, baseId, allocaLogId, dbSerive, indexobjecs, successObj);
        }
        private static void DeleteSyncedDatas(Context ctx, long allocaLogId, HashSet<string> destIds)
        {
            var ids = destIds.Distinct().ToArray();
            var param = new List<SqlParam>();
            param.Add(new SqlParam("@IDS", KDDbType.udt_varchartable, ids));
            param.Add(new SqlParam("@FID", KDDbType.Int64, allocaLogId));
            // The ids travel as a varchar table-valued parameter. The cardinality helper builds a
            // subquery over @IDS whose rows are matched as b.FID, so only this log's detail rows
            // for those objects are deleted.
            var cardinality = StringUtils.GetSqlWithCardinality(ids.Count(), "@IDS", 2, false);
            string deleteFormat = string.Format(@"DELETE FROM T_ORG_AUTOALLOCLOGDETAIL WHERE EXISTS (" + cardinality + " WHERE b.FID=T_ORG_AUTOALLOCLOGDETAIL.FDETAILOBJECTID) AND FID = @FID ");
            DBUtils.Execute(ctx, deleteFormat, param);
        }

        /// <summary>
        /// Overwrites the header status and remark from caller totals: totleCount 10 with failCount
        /// 0 gives S, 3 gives P with 7 successes, 10 gives F. Used time and notify flag keep what
        /// UpdateAllocLogInf last wrote.
        /// </summary>
        public static void UpdateTotalAllocateLogInfoAtLast(Context ctx, long allocaLogId, int totleCount, int failCount)
        {
            string status = "F";
            var successNum = totleCount - failCount;
            if (failCount == 0)
            {
                status = "S";
            }
            else if (successNum > 0)
            {
                status = "P";
            }
            string summaryMess = string.Format(ResManager.LoadKDString("一共同步{0}条，成功{1}条，失败{2}条", "002002030029513", SubSystemType.SYS), totleCount, successNum, failCount);
            //执行机器名和上下文
              summaryMess += string.Format(ResManager.LoadKDString("。执行机器为{0},上下文ID为{1}", "002002030029759", SubSystemType.SYS), ctx.ComputerName, ctx.ContextId);

            string exucteInfo = string.Format(@"update T_ORG_AUTOALLOCLOGINFO set FRUNSTATUS='{0}' where FID={1};"
     , status, allocaLogId);

            string remarkInfo = string.Format(@"update T_ORG_AUTOALLOCLOGINFO_L set FREMARK='{0}' where FID={1} AND FLOCALEID=2052;"
              , EscapeSqlText(summaryMess), allocaLogId);
            List<string> sqlCollection = new List<string>();

            //更新基本信息
            sqlCollection.Add(exucteInfo);
            //更新备注
            sqlCollection.Add(remarkInfo);
            var dbService = ServiceHelper.GetService<IDBService>();
            dbService.ExecuteBatch(ctx, sqlCollection);
        }
        #endregion

        #region 审核,反审核
        /// <summary>
        /// 记录分配日志
        /// </summary>
        /// <param name="result"></param>
        /// <param name="ctx"></param>
        /// <param name="allocateParameter"></param>
        public static void LogResult(IOperationResult result, Context ctx, AllocateParameter allocateParameter, string type = "0")
        {
            //调试
            Logger.Info("基础资料分配", "开始记录日志", true);

            // Nothing is logged when the parameter is null or its IsLogResult flag is off.
            if (allocateParameter == null || !allocateParameter.IsLogResult)
            {
                return;
            }
            var dbSerive = ServiceHelper.GetService<IDBService>();
            // On the first batch (AllocateLogId 0), a header is created and finalised from this
            // batch alone. Its id is stored back on allocateParameter so later batches update the
            // same header, and alocatLogInfos is seeded with CreateTime and this batch's counts.
            if (allocateParameter.AllocateLogId == 0)
            {
                int successCount = 0;
                int failCount = 0;
                int allocaLogId = InsertAllocLogInf(ctx, result, dbSerive,
                    allocateParameter.BusinessInfo == null ? "" : allocateParameter.BusinessInfo.GetForm().Id, System.DateTime.Now, allocateParameter.PkId.Count, ref successCount, ref failCount);
                allocateParameter.AllocateLogId = allocaLogId;
                AllocateLogInfo allocateLogInfo = new AllocateLogInfo();
                allocateLogInfo.FirstRunTime = allocateParameter.CreateTime;
                allocateLogInfo.SuccessCount = successCount;
                allocateLogInfo.FailCount = failCount;
                alocatLogInfos[allocateParameter.AllocateLogId] = allocateLogInfo;
            }
            else
            {
                //仅用于优化频繁操作数据库
                InsertAllocLogInf(ctx, result, allocateParameter, dbSerive);
            }
            // Detail rows are added on every batch, first or later, under
            // allocateParameter.AllocateLogId.
            InsertAllocLogDetailPara(ctx, result, allocateParameter, dbSerive);

            //调试
            Logger.Info("基础资料分配", "结束记录日志", true);
        }

        /// <summary>
        /// Running totals shared across calls, keyed by header id. Each entry holds the first run
        /// time used for elapsed time and the success and failure counts accumulated so far.
        /// </summary>
        private static Dictionary<int, AllocateLogInfo> alocatLogInfos = new Dictionary<int, AllocateLogInfo>();
        #endregion

        #region 通用逻辑
        #region 审批中心同步用到
        /// <summary>
        /// 记录同步日志
        /// </summary>
        /// <param name="result"></param>
        /// <param name="ctx"></param>
        /// <param name="baseId"></param>
        public static void LogResult(IOperationResult result, Context ctx, string baseId, DateTime beginTime, Dictionary<int, BeforeSaveObject> indexobjecs)
        {
            // Returns without writing when no objects are indexed. Otherwise it creates a finished
            // header and adds detail rows, with successes included only when the user parameter
            // asks for them.
            if (indexobjecs == null || indexobjecs.Count <= 0)
            {
                return;
            }
            var dbSerive = ServiceHelper.GetService<IDBService>();
            long allocaLogId = InsertAllocLogInf(ctx, result, dbSerive, baseId, beginTime, indexobjecs.Count);
            //查询设置参数是否记录功能
            bool isRecordSuccess = IsRecordSuccessLogDetails(ctx);
            //只记录失败，如果成功也存
            InsertAllocLogDetailPara(ctx, result, baseId, allocaLogId, dbSerive, indexobjecs, isRecordSuccess);
        }

        /// <summary>
        /// Inserts the header as failed with start and used time set to now, then computes the
        /// outcome and updates status, elapsed time, user and the 2052 remark. Successes are
        /// totleCount minus the distinct failed indexes; the new 32-bit id is returned.
        /// </summary>
        private static int InsertAllocLogInf(Context ctx, IOperationResult result, IDBService dbSerive, string baseId, DateTime beginTime, int totleCount)
        {
            List<string> sqlCollection = new List<string>();
            //执行机器名和上下文
            string contextAndPCName = ResManager.LoadKDString("。执行机器为{0},上下文ID为{1}", "002002030029759", SubSystemType.SYS);

            int[] id = dbSerive.GetSequenceInt32(ctx, "T_ORG_AUTOALLOCLOGINFO", 1);
            int[] localeId = dbSerive.GetSequenceInt32(ctx, "T_ORG_AUTOALLOCLOGINFO_L", 1);
            string fieldVar = string.Format(@"insert into T_ORG_AUTOALLOCLOGINFO(FID,FSTARTTIME,FUSEDTIME,FRUNWAY,FRUNSTATUS,FOBJECTTYPEID) values({0},NOW(),NOW(),'M','F',isnull((select top 1 FID from T_META_OBJECTTYPE where upper(FID) = upper('{1}')), ' '));", id[0], EscapeSqlText(baseId));
            string listVar = string.Format(@"INSERT INTO T_ORG_AUTOALLOCLOGINFO_L(FPKID,FID,FLOCALEID) VALUES({0},{1},2052);", localeId[0], id[0]);
            sqlCollection.Add(fieldVar);
            sqlCollection.Add(listVar);
            dbSerive.ExecuteBatch(ctx, sqlCollection);

            string isSuccessStatus = "F";
            string summaryMess = "";

            //获取实际失败数
            var failureSet = new HashSet<int>();
            var failedNum = 0;
            foreach (var error in result.ValidationErrors)
            {
                if (!failureSet.Contains(error.DataEntityIndex))
                {
                    failureSet.Add(error.DataEntityIndex);
                    failedNum++;
                }
            }

            foreach (OperateResult p in result.OperateResult)
            {
                if (!p.SuccessStatus && !failureSet.Contains(p.DataEntityIndex))
                {
                    failureSet.Add(p.DataEntityIndex);
                    failedNum++;
                }
            }

            //实际成功数
            var sucessNum = totleCount - failedNum;
            if (failedNum == 0)
            {
                isSuccessStatus = "S";
            }
            else if (sucessNum > 0)
            {
                isSuccessStatus = "P";
            }
            if (failedNum + sucessNum == 0)
            {
                summaryMess = ResManager.LoadKDString("没有可以同步的数据", "002002030029553", SubSystemType.SYS);
            }
            else
            {
                // Here the reported total is failedNum plus sucessNum, which equals totleCount.
                summaryMess = string.Format(ResManager.LoadKDString("一共同步{0}条，成功{1}条，失败{2}条", "002002030029513", SubSystemType.SYS), failedNum + sucessNum, sucessNum, failedNum);
            }
             summaryMess += string.Format(contextAndPCName, ctx.ComputerName, ctx.ContextId);
            
            var runTime = string.Format(@"update T_ORG_AUTOALLOCLOGINFO set FRUNWAY='{0}',FRUNSTATUS='{1}',FUSEDTIME=TO_DATE('{2}','yyyy-MM-dd hh:mm:ss'),FALLOCATEID={4} where FID={3};"
                , "M", isSuccessStatus, GetTime(DateTime.Now - beginTime), id[0], ctx.UserId);
            var summaryinfo = string.Format(@"update T_ORG_AUTOALLOCLOGINFO_L set FREMARK='{0}' where FID={1} AND FLOCALEID=2052;"
                , EscapeSqlText(summaryMess), id[0]);

            sqlCollection.Add(runTime);
            sqlCollection.Add(summaryinfo);

            dbSerive.ExecuteBatch(ctx, sqlCollection);

            return id[0];
        }

        /// <summary>
        /// Same steps as the previous overload, but this batch's counts are handed back through
        /// successCount and failCount so LogResult can seed alocatLogInfos. For example, totleCount
        /// 5, errors on index 1 twice and a failed result on index 3 give failCount 2, successCount
        /// 3 and status P.
        /// </summary>
        private static int InsertAllocLogInf(Context ctx, IOperationResult result, IDBService dbSerive
            , string baseId, DateTime beginTime, int totleCount, ref int successCount, ref int failCount)
        {
            List<string> sqlCollection = new List<string>();
            //执行机器名和上下文
            string contextAndPCName = ResManager.LoadKDString("。执行机器为{0},上下文ID为{1}", "002002030029759", SubSystemType.SYS);

            int[] id = dbSerive.GetSequenceInt32(ctx, "T_ORG_AUTOALLOCLOGINFO", 1);
            int[] localeId = dbSerive.GetSequenceInt32(ctx, "T_ORG_AUTOALLOCLOGINFO_L", 1);
            string insertBasicSql = string.Format(@"insert into T_ORG_AUTOALLOCLOGINFO(FID,FSTARTTIME,FUSEDTIME,FRUNWAY,FRUNSTATUS,FOBJECTTYPEID) values({0},NOW(),NOW(),'M','F',isnull((select top 1 FID from T_META_OBJECTTYPE where upper(FID) = upper('{1}')), ' '));", id[0], EscapeSqlText(baseId));
            string insertSummarySql = string.Format("INSERT INTO T_ORG_AUTOALLOCLOGINFO_L(FPKID,FID,FLOCALEID) VALUES({0},{1},2052);", localeId[0], id[0]);
            sqlCollection.Add(insertBasicSql);
            sqlCollection.Add(insertSummarySql);
            dbSerive.ExecuteBatch(ctx, sqlCollection);

            string isSuccessStatus = "F";
            string summaryMess = "";

            //获取实际失败数,通过DataEntityIndex进行查重
            var failureSet = new HashSet<int>();
            failCount = 0;
            foreach (var error in result.ValidationErrors)
            {
                if (!failureSet.Contains(error.DataEntityIndex))
                {
                    failureSet.Add(error.DataEntityIndex);
                    failCount++;
                }
            }

            foreach (OperateResult p in result.OperateResult)
            {
                if (!p.SuccessStatus && !failureSet.Contains(p.DataEntityIndex))
                {
                   failureSet.Add(p.DataEntityIndex);
                   failCount++;
                }
            }

            //实际成功数
            successCount = totleCount - failCount;
            if (failCount == 0)
            {
                isSuccessStatus = "S";
            }
            else if (successCount > 0)
            {
                isSuccessStatus = "P";
            }
            if (failCount + successCount == 0)
            {
                summaryMess = ResManager.LoadKDString("没有可以同步的数据", "002002030029553", SubSystemType.SYS);
            }
            else
            {
                summaryMess = string.Format(ResManager.LoadKDString("一共同步{0}条，成功{1}条，失败{2}条", "002002030029513", SubSystemType.SYS), failCount + successCount, successCount, failCount);
            }
             summaryMess += string.Format(contextAndPCName, ctx.ComputerName, ctx.ContextId);
            
            var runTime = string.Format(@"update T_ORG_AUTOALLOCLOGINFO set FRUNWAY='{0}',FRUNSTATUS='{1}',FUSEDTIME=TO_DATE('{2}','yyyy-MM-dd hh:mm:ss'),FALLOCATEID={4} where FID={3};"
                , "M", isSuccessStatus, GetTime(DateTime.Now - beginTime), id[0], ctx.UserId);
            var summaryinfo = string.Format(@"update T_ORG_AUTOALLOCLOGINFO_L set FREMARK='{0}' where FID={1} AND FLOCALEID=2052;"
                , EscapeSqlText(summaryMess), id[0]);

            sqlCollection.Add(runTime);
            sqlCollection.Add(summaryinfo);

            dbSerive.ExecuteBatch(ctx, sqlCollection);

            return id[0];
        }
        /// <summary>
        /// Writes one 'F' row per validation error whose DataEntityIndex has an entry in
        /// indexobjecs. Then it writes one row per operate result that failed, or per every result
        /// when successObj is true, again only for indexed entries. Type, organisations and name
        /// come from the BeforeSaveObject, not from the database.
        /// </summary>
        private static void InsertAllocLogDetailPara(Context ctx, IOperationResult result, string baseId
            , long allocaLogId, IDBService dbSerive, Dictionary<int, BeforeSaveObject> indexobjecs, bool successObj)
        {
            //遍历数据组装日志
            int count = result.ValidationErrors.Count
                + result.OperateResult.Select(opResult => !opResult.SuccessStatus
                ).ToList().Count;
            // When count is 0, no sequence ids are taken and nothing is written.
            if (count == 0)
            {
                Logger.Info("Mutli_Org", "not had result");
                return;
            }
            DataTable dtObj = GetALLOCLOGDETAILTable();
            DataTable dtObjL = GetALLOCLOGDETAIL_LTable();
            // Sequence ids are reserved for count rows, and detailCount walks through them as rows
            // are appended. Rows come from at most every validation error and every operate
            // result, so the arrays cover them.
            int[] id = dbSerive.GetSequenceInt32(ctx, "T_ORG_AUTOALLOCLOGDETAIL", count);
            int[] localeId = dbSerive.GetSequenceInt32(ctx, "T_ORG_AUTOALLOCLOGDETAIL_L", count);
            int detailCount = 0;
            foreach (ValidationErrorInfo error in result.ValidationErrors)
            {
                BeforeSaveObject objInfo = null;
                if (indexobjecs != null && indexobjecs.TryGetValue(error.DataEntityIndex, out objInfo))
                {
                    DataRow dr = dtObj.NewRow();
                    dtObj.Rows.Add(dr);
                    dr["FID"] = allocaLogId; //日志Id
                    dr["FAUTOALLOCLOGDETAILID"] = id[detailCount];
                    dr["FDETAILOBJECTTYPEID"] = objInfo.ObjectTypeId;
                    dr["FDETAILSTATUS"] = "F";
                    dr["FCREATEORGID"] = objInfo.CreateOrgId;
                    dr["FALLOCATEORGID"] = objInfo.AllocatOrgId;
                    dr["FDETAILOBJECTID"] = error.BillPKID;

                    string title = "";
                    if (error.Title != null)
                    {
                        // Titles are cut to 500 characters and messages to 2000, so a
                        // 2,300-character message keeps its first 2000.
                        title = error.Title.Length > 500 ? error.Title.Substring(0, 500) : error.Title;
                    }
                    string message = "";
                    if (error.Message != null)
                    {
                        message = error.Message.Length > 2000 ? error.Message.Substring(0, 2000) : error.Message;
                    }
                    DataRow drl = dtObjL.NewRow();
                    dtObjL.Rows.Add(drl);
                    drl["FPKID"] = localeId[detailCount];
                    drl["FAUTOALLOCLOGDETAILID"] = id[detailCount];
                    drl["FLOCALEID"] = ctx.UserLocale == null || ctx.UserLocale.LCID == 0 ? 2052 : ctx.UserLocale.LCID;
                    drl["FDETAILOBJECTTYPENAME"] = objInfo.ObjectTypeName;
                    drl["FDETAILTITLE"] = title;
                    drl["FDETAILREMARK"] = message;
                    detailCount++;
                }
            }
            foreach (OperateResult p in result.OperateResult)
            {
                // Failures are always logged; successes only when successObj is set.
                if (!p.SuccessStatus || successObj)
                {
                    BeforeSaveObject objInfo = null;
                    if (indexobjecs != null && indexobjecs.TryGetValue(p.DataEntityIndex, out objInfo))
                    {
                        DataRow dr = dtObj.NewRow();
                        dtObj.Rows.Add(dr);
                        dr["FID"] = allocaLogId; //日志Id
                        dr["FAUTOALLOCLOGDETAILID"] = id[detailCount];
                        dr["FDETAILOBJECTTYPEID"] = objInfo.ObjectTypeId;
                        dr["FDETAILSTATUS"] = p.SuccessStatus ? "S" : "F";
                        dr["FCREATEORGID"] = objInfo.CreateOrgId;
                        dr["FALLOCATEORGID"] = objInfo.AllocatOrgId;
                        dr["FDETAILOBJECTID"] = p.PKValue;

                        string title = "";
                        if (p.Name != null)
                        {
                            title = p.Name.Length > 500 ? p.Name.Substring(0, 500) : p.Name;
                        }
                        string message = "";
                        if (p.Message != null)
                        {
                            message = p.Message.Length > 2000 ? p.Message.Substring(0, 2000) : p.Message;
                        }
                        DataRow drl = dtObjL.NewRow();
                        dtObjL.Rows.Add(drl);
                        drl["FPKID"] = localeId[detailCount];
                        drl["FAUTOALLOCLOGDETAILID"] = id[detailCount];
                        drl["FLOCALEID"] = ctx.UserLocale == null || ctx.UserLocale.LCID == 0 ? 2052 : ctx.UserLocale.LCID;
                        drl["FDETAILOBJECTTYPENAME"] = objInfo.ObjectTypeName;
                        drl["FDETAILTITLE"] = title;
                        drl["FDETAILREMARK"] = message;

                        detailCount++;
                    }
                }
            }
            if (detailCount == 0)
            {
                return;
            }
            DBUtils.BulkInserts(ctx, dtObj);
            DBUtils.BulkInserts(ctx, dtObjL);
        }
        #endregion

        /// <summary>
        /// Detail rows for the audit/unaudit flow. Validation errors are resolved to header ids and
        /// always written as 'F'. Operate results are written when failed or when success logging
        /// is on, skipping ids already logged from an error except during Recovery. Type number,
        /// name and use organisation come from LoadObjectTypeInf, defaulting to empty strings for
        /// ids it did not return.
        /// </summary>
        private static void InsertAllocLogDetailPara(Context ctx, IOperationResult result, AllocateParameter allocateParameter, IDBService dbSerive)
        {
            //遍历数据组装日志
            int count = result.ValidationErrors.Count
                + result.OperateResult.Select(opResult => !opResult.SuccessStatus
                ).ToList().Count;
            if (count == 0)
            {
                Logger.Info("Mutli_Org", "not had result");
                return;
            }
            DataTable dtObj = GetALLOCLOGDETAILTable();
            DataTable dtObjL = GetALLOCLOGDETAIL_LTable();
            int[] id = dbSerive.GetSequenceInt32(ctx, "T_ORG_AUTOALLOCLOGDETAIL", count);
            int[] localeId = dbSerive.GetSequenceInt32(ctx, "T_ORG_AUTOALLOCLOGDETAIL_L", count);
            //加载单据类型名，用于记录日志
            Dictionary<string, DetailObjectTypeInfoMore> objectTypeInfs
                = LoadObjectTypeInf(ctx, allocateParameter, allocateParameter.CreateOrgId, result);
            int detailCount = 0;
            HashSet<string> notEffectResult = new HashSet<string>();
            foreach (ValidationErrorInfo error in result.ValidationErrors)
            {
                // Error ids on entry rows are mapped to their header id, so the type lookup and
                // the duplicate check against operate results use the same key.
                string billPkIdStr = GetTrueBillPkId(ctx, error, allocateParameter, result);
                notEffectResult.Add(billPkIdStr);

                DetailObjectTypeInfoMore objInfo = new DetailObjectTypeInfoMore("", "", "");
                if (objectTypeInfs != null && objectTypeInfs.ContainsKey(billPkIdStr))
                {
                    objInfo = objectTypeInfs[billPkIdStr];
                }
                // The use organisation is taken from the error's "useOrgId" user-defined info
                // first, then from the loaded use-org column, and becomes "0" when blank.
                var useOrgId = "0";
                if (error.UserDefinedErrorInfos != null && error.UserDefinedErrorInfos.ContainsKey("useOrgId"))
                {
                    useOrgId = error.UserDefinedErrorInfos["useOrgId"].ToString();
                }
                else
                {
                    useOrgId = objInfo.ObjectTypeUseOrgId;
                }
                if (string.IsNullOrWhiteSpace(useOrgId))
                {
                    useOrgId = "0";
                }
                DataRow dr = dtObj.NewRow();
                dtObj.Rows.Add(dr);
                dr["FID"] = allocateParameter.AllocateLogId; //日志Id
                dr["FAUTOALLOCLOGDETAILID"] = id[detailCount];
                dr["FDETAILOBJECTTYPEID"] = objInfo.ObjectTypeId;
                dr["FDETAILSTATUS"] = "F";
                dr["FCREATEORGID"] = allocateParameter.CreateOrgId;
                dr["FALLOCATEORGID"] = useOrgId;
                // The stored object id stays the raw BillPKID even when the lookup used the mapped
                // header id.
                dr["FDETAILOBJECTID"] = error.BillPKID;

                string title = "";
                if (error.Title != null)
                {
                    title = error.Title.Length > 500 ? error.Title.Substring(0, 500) : error.Title;
                }
                string message = "";
                if (error.Message != null)
                {
                    message = error.Message.Length > 2000 ? error.Message.Substring(0, 2000) : error.Message;
                }
                DataRow drl = dtObjL.NewRow();
                dtObjL.Rows.Add(drl);
                drl["FPKID"] = localeId[detailCount];
                drl["FAUTOALLOCLOGDETAILID"] = id[detailCount];
                drl["FLOCALEID"] = ctx.UserLocale == null || ctx.UserLocale.LCID == 0 ? 2052 : ctx.UserLocale.LCID;
                drl["FDETAILOBJECTTYPENAME"] = objInfo.ObjectTypeName;
                drl["FDETAILTITLE"] = title;
                drl["FDETAILREMARK"] = message;

                detailCount++;
            }
            // The success-logging flag is read once per call, before the operate-result loop.
            bool successObj = IsRecordSuccessLogDetails(ctx);
            string masterFieldPropertyName = GetMasterFieldPropertyName(allocateParameter);
            string numberFieldPropertyName = GetNumberFieldPropertyName(allocateParameter); 
            foreach (OperateResult p in result.OperateResult)
            {
                //failed记录
                if (!p.SuccessStatus//功能参数配置中设置记录成功日志时，也记录成功的详细日志
                    || successObj)
                {
                    string objectId = p.PKValue.ToString();
                    // During Recovery with successful entities present, objectId becomes the
                    // master id of the entity whose number equals the result's Number, so the type
                    // lookup uses that id. The scan stops at the first entity lacking either
                    // property, and FDETAILOBJECTID still receives p.PKValue.
                    if (allocateParameter.AllocateType == BOSEnums.Enu_AllocateType.Recovery && result.SuccessDataEnity != null )
                    {
                        // 当反分配时 在编码重复的情况下 返回的Pkvalue是=-1
                        if (!String.IsNullOrEmpty (masterFieldPropertyName)  && !String.IsNullOrEmpty(numberFieldPropertyName))
                        {
                            foreach (DynamicObject item in result.SuccessDataEnity)
                            {
                                if (DynamicObjectUtils.Contains(item, masterFieldPropertyName) && DynamicObjectUtils.Contains(item, numberFieldPropertyName))
                                {
                                    string masterId = item[masterFieldPropertyName].ToString();
                                    string number = item[numberFieldPropertyName].ToString();
                                    if (p.Number == number)
                                    {
                                        objectId = masterId;
                                        break;
                                    }
                                  
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        
                     }
                     // An id already logged from a validation error gets no second row, except
                     // during Recovery, where every qualifying result is written.
                     if (!notEffectResult.Contains(objectId) || allocateParameter.AllocateType == BOSEnums.Enu_AllocateType.Recovery)//如果错误里有相同的ID，就不再记录
                     {
                          DetailObjectTypeInfoMore objInfo = new DetailObjectTypeInfoMore("", "", "");
                          if (objectTypeInfs != null && objectTypeInfs.ContainsKey(objectId))
                          {
                            objInfo = objectTypeInfs[objectId];
                          }

                          DataRow dr = dtObj.NewRow();
                          dtObj.Rows.Add(dr);
                          dr["FID"] = allocateParameter.AllocateLogId; //日志Id
                          dr["FAUTOALLOCLOGDETAILID"] = id[detailCount];
                          dr["FDETAILOBJECTTYPEID"] = objInfo.ObjectTypeId;
                          dr["FDETAILSTATUS"] = p.SuccessStatus ? "S" : "F";
                          dr["FCREATEORGID"] = allocateParameter.CreateOrgId;
                          // A blank use-org string gives 0; any other value must convert to Int64.
                          long aloctedOrgId = 0;
                          if (!String.IsNullOrEmpty (objInfo.ObjectTypeUseOrgId) )
                          {
                             aloctedOrgId = Convert.ToInt64(objInfo.ObjectTypeUseOrgId);
                          }
                          dr["FALLOCATEORGID"] = aloctedOrgId;
                          dr["FDETAILOBJECTID"] = p.PKValue;

                          string title = "";
                          if (p.Name != null)
                          {
                            title = p.Name.Length > 500 ? p.Name.Substring(0, 500) : p.Name;
                          }
                          string message = "";
                          if (p.Message != null)
                          {
                            message = p.Message.Length > 2000 ? p.Message.Substring(0, 2000) : p.Message;
                          }
                          DataRow drl = dtObjL.NewRow();
                          dtObjL.Rows.Add(drl);
                          drl["FPKID"] = localeId[detailCount];
                          drl["FAUTOALLOCLOGDETAILID"] = id[detailCount];
                          drl["FLOCALEID"] = ctx.UserLocale == null || ctx.UserLocale.LCID == 0 ? 2052 : ctx.UserLocale.LCID;
                          drl["FDETAILOBJECTTYPENAME"] = objInfo.ObjectTypeName;
                          drl["FDETAILTITLE"] = title;
                          drl["FDETAILREMARK"] = message;

                          detailCount++;
                    }
                  
                }
            }
            if (detailCount == 0)
            {
                return;
            }
            DBUtils.BulkInserts(ctx, dtObj);
            DBUtils.BulkInserts(ctx, dtObjL);
        }

        /// <summary>
        /// 获取日志明细表结构
        /// </summary>
        /// <returns></returns>
        private static DataTable GetALLOCLOGDETAILTable()
        {
            // Column names match the detail table's columns used in the queries here; key and
            // organisation columns are Int64, object ids and status are strings.
            DataTable dtObj = new DataTable("T_ORG_AUTOALLOCLOGDETAIL");
            DataColumn column;
            column = new DataColumn();
            column.DataType = System.Type.GetType("System.Int64");
            column.ColumnName = "FID";
            dtObj.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.Int64");
            column.ColumnName = "FAUTOALLOCLOGDETAILID";
            dtObj.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "FDETAILOBJECTTYPEID";
            dtObj.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "FDETAILOBJECTID";
            dtObj.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "FDETAILSTATUS";
            dtObj.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.Int64");
            column.ColumnName = "FCREATEORGID";
            dtObj.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.Int64");
            column.ColumnName = "FALLOCATEORGID";
            dtObj.Columns.Add(column);

            return dtObj;
        }

        /// <summary>
        /// 获取日志明细表多语言结构
        /// </summary>
        /// <returns></returns>
        private static DataTable GetALLOCLOGDETAIL_LTable()
        {
            // Locale companion table: FAUTOALLOCLOGDETAILID links each row to its detail row and
            // FLOCALEID carries the LCID.
            DataTable dtObj = new DataTable("T_ORG_AUTOALLOCLOGDETAIL_l");
            DataColumn column;
            column = new DataColumn();
            column.DataType = System.Type.GetType("System.Int64");
            column.ColumnName = "FPKID";
            dtObj.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.Int64");
            column.ColumnName = "FAUTOALLOCLOGDETAILID";
            dtObj.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.Int64");
            column.ColumnName = "FLOCALEID";
            dtObj.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "FDETAILOBJECTTYPENAME";
            dtObj.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "FDETAILTITLE";
            dtObj.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "FDETAILREMARK";
            dtObj.Columns.Add(column);

            return dtObj;
        }

        /// <summary>
        /// 加载单据类型名
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="allocateParameter"></param>
        /// <param name="createOrgId"></param>
        /// <returns></returns>
        private static Dictionary<string, DetailObjectTypeInfoMore> LoadObjectTypeInf(Context ctx, AllocateParameter allocateParameter, long createOrgId, IOperationResult result)
        {
            // Queries the form's root table for number, name and use organisation of the logged
            // objects, keyed by primary-key text. An empty dictionary comes back when
            // allocateParameter is null or no ids were gathered.
            Dictionary<string, DetailObjectTypeInfoMore> infDic = new Dictionary<string, DetailObjectTypeInfoMore>();
            if (allocateParameter == null)
            {
                return infDic;
            }

            var metaService = ServiceHelper.GetService<IMetaDataService>();
            // Metadata is loaded fresh for the form id so field table and column names can be read
            // from it.
            FormMetadata formDataMetadata = metaService.Load(ctx, allocateParameter.BusinessInfo.GetForm().Id) as FormMetadata;
            BusinessInfo businessInfo = formDataMetadata.BusinessInfo;
            Form form = businessInfo.GetForm();
            Entity rootEntity = formDataMetadata.BusinessInfo.RootTable.Entity;

            string typeNumberFieldKey = form.NumberFieldKey;
            string typeNameFieldKey = form.NameFieldKey;
            string createOrgFieldKey = businessInfo.GetField(form.CreateOrgFieldKey).FieldName;
            string useOrgFieldNumber = businessInfo.GetField(form.UseOrgFieldKey).FieldName;

            //记录单据类型编码表达式
            string typeNumberExpression = string.Empty;
            //记录单据类型名称表达式
            string typeNameExpression = string.Empty;
            //记录where语句
            string whereExpression = string.Empty;

            string strFromTableName = rootEntity.TableName;
            string multiLangWhere = string.Empty;
            KDDbType pkFormKDDbType = KDDbType.udt_inttable;                 //主键字段格式，缺省为整型
            int sqlCardinality = 1;
            // The table-valued parameter type and the matching cardinality argument follow the
            // form's primary-key type, string or integer.
            if (form.PkFieldType == EnumPkFieldType.VarChar)    //判断是否字符型的主键
            {
                pkFormKDDbType = KDDbType.udt_varchartable;
                sqlCardinality = 2;
            }

            HashSet<long> idSet = new HashSet<long>();
            HashSet<string> strIndSet = new HashSet<string>();
            // For Recovery the requested PkId list is looked up; otherwise each non-blank PKValue
            // from the operate results. In both cases each validation error's id is added after
            // mapping to its header id, and numeric keys must convert to Int64.
            if(allocateParameter.AllocateType == BOSEnums.Enu_AllocateType.Recovery)
            {
                foreach (var allocateItem in allocateParameter.PkId)
                {
                    //根据主键字段类型选择处理
                    if (form.PkFieldType == EnumPkFieldType.VarChar)    //判断是否字符型的主键
                    {
                        strIndSet.Add(allocateItem.ToString());
                    }
                    else
                    {
                        idSet.Add(Convert.ToInt64(allocateItem));
                    }
                }
            }
            else
            {
                foreach (OperateResult p in result.OperateResult)
                {
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(p.PKValue))
                    {
                        //根据主键字段类型选择处理
                        if (form.PkFieldType == EnumPkFieldType.VarChar)    //判断是否字符型的主键
                        {
                            strIndSet.Add(p.PKValue.ToString());
                        }
                        else
                        {
                            idSet.Add(Convert.ToInt64(p.PKValue));
                        }
                    }
                }
            }

            foreach (var error in result.ValidationErrors)
            {
                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(error.BillPKID))
                {
                    string billPkIdStr = GetTrueBillPkId(ctx, error, allocateParameter, result);
                    //根据主键字段类型选择处理
                    if (form.PkFieldType == EnumPkFieldType.VarChar)    //判断是否字符型的主键
                    {
                        strIndSet.Add(billPkIdStr.ToString());
                    }
                    else
                    {
                        idSet.Add(Convert.ToInt64(billPkIdStr));
                    }
                }
            }

            if (idSet.Count == 0 && strIndSet.Count ==0 )
            {
                return infDic;
            }
            //类型编码
            if (!string.IsNullOrWhiteSpace(typeNumberFieldKey))
            {
                Field numberField = businessInfo.GetField(typeNumberFieldKey);
                typeNumberExpression = numberField.TableName + "." + numberField.FieldName;
            }
            //类型名称
            if (!string.IsNullOrWhiteSpace(typeNameFieldKey))
            {
                Field nameField = businessInfo.GetField(typeNameFieldKey);
                typeNameExpression = nameField.TableName + "." + nameField.FieldName;
                // A multilingual name field adds a left join to the root table's _L table. Rows
                // are kept for the default locale or where no locale row exists, and the name is
                // read from the _L column.
                if (nameField is MultiLangTextField)
                {
                    strFromTableName = string.Format(" {0} left join {0}_L on {0}.{1} = {0}_L.{1} ",
                     rootEntity.TableName, rootEntity.EntryPkFieldName);
                    multiLangWhere = string.Format(" ( {0}_L.FLocaleId is null or {0}_L.FLocaleId = {1} ) ",
                     rootEntity.TableName, ctx.DefaultLocale.LCID);
                    typeNameExpression = nameField.TableName + "_L." + nameField.FieldName;
                }
            }
            //使用组织表达式
            if (!string.IsNullOrWhiteSpace(useOrgFieldNumber))
            {
                Field useOrgField = businessInfo.GetField(useOrgFieldNumber);
                useOrgFieldNumber = useOrgField.TableName + "." + useOrgField.FieldName;
            }
            
            // Only objects created by the given organisation are returned; others get no entry and
            // fall back to empty type info.
            whereExpression = string.Format(" where {1}.{0} = @CreateOrgId ", createOrgFieldKey, rootEntity.TableName);
            // query过滤条件多语言字段
            if (!string.IsNullOrWhiteSpace(multiLangWhere))
            {
                whereExpression += string.Format(" AND {0}", multiLangWhere);
            }
            List<SqlParam> parameter = new List<SqlParam>();
            parameter.Add(new SqlParam("@CreateOrgId", KDDbType.Int64, createOrgId));
            string strIN = string.Empty;
            if (form.PkFieldType == EnumPkFieldType.VarChar)    //判断是否字符型的主键
            {
                parameter.Add(new SqlParam("@IDS", pkFormKDDbType, strIndSet.ToArray()));
                strIN = StringUtils.GetSqlWithCardinality(strIndSet.Count, "@IDS", sqlCardinality, false);
            }
            else
            {
                parameter.Add(new SqlParam("@IDS", pkFormKDDbType, idSet.ToArray()));          
                strIN = StringUtils.GetSqlWithCardinality(idSet.Count, "@IDS", sqlCardinality, false);
            }
            // Each selected row must have its primary key among the @IDS values, matched through
            // the subquery's b.FID.
            whereExpression += string.Format(" AND EXISTS (" + strIN + " WHERE b.FID={0}.{1}) ", rootEntity.TableName,
                rootEntity.EntryPkFieldName);

            // Absent number, name or use-org expressions become empty string literals, so reader
            // positions 1 to 3 always hold number, name and use organisation.
            string strsql = string.Format("select {0}, {1}, {2} ,{3} from {4} {5}",
                 rootEntity.TableName + "." + rootEntity.EntryPkFieldName,
                 string.IsNullOrEmpty(typeNumberExpression) ? " '' as Number" : typeNumberExpression,
                 string.IsNullOrEmpty(typeNameExpression) ? " '' as Name" : typeNameExpression,
                 string.IsNullOrEmpty(useOrgFieldNumber) ? " '' as UseOrgId" : useOrgFieldNumber,
                 strFromTableName, whereExpression);

            using (IDataReader reader = DBUtils.ExecuteReader(ctx, strsql, parameter))
            {
                while (reader.Read())
                {
                    DetailObjectTypeInfoMore infoMode = new DetailObjectTypeInfoMore(
                        reader[1].ToString(), reader[2].ToString(), reader[3].ToString());
                    // A later row with the same key replaces an earlier one.
                    infDic[reader[0].ToString()] = infoMode;
                }
            }

            return infDic;
        }
        #endregion 生产分配时的日志记录 + 审核/反审核时的日志记录 + 审批中心同步日志记录
        #region 通用日志逻辑
        /// <summary>
        /// 插入分配日志表
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="result"></param>
        /// <param name="allocateParameter"></param>
        /// <param name="dbSerive"></param>
        private static void InsertAllocLogInf(Context ctx, IOperationResult result, AllocateParameter allocateParameter, IDBService dbSerive)
        {
            // Updates an existing header after a later batch by adding this batch's counts to the
            // running totals in alocatLogInfos. Nothing is written when result is null.
            if (result == null)
            {
                return;
            }
            //完整执行分配，需加上日志记录表
            DateTime beginTime =System.DateTime.Now;

            string isSuccessStatus = "F";

            //如果为第一批
            int successCount = 0;
            int failCount = 0;
            // A zero-count entry with FirstRunTime from CreateTime is stored when the id is 0 or
            // not yet tracked; a tracked id continues from its stored counts.
            if (allocateParameter.AllocateLogId == 0)
            {
                AllocateLogInfo firstLogInfo = new AllocateLogInfo();
                firstLogInfo.FirstRunTime = allocateParameter.CreateTime;
                alocatLogInfos[allocateParameter.AllocateLogId] = firstLogInfo;
            }
            else if (alocatLogInfos.ContainsKey(allocateParameter.AllocateLogId))
            {
                AllocateLogInfo allocateLogInfo = alocatLogInfos[allocateParameter.AllocateLogId];

                successCount += allocateLogInfo.SuccessCount;
                failCount += allocateLogInfo.FailCount;

            }
            else
            {
                AllocateLogInfo firstLogInfoModify = new AllocateLogInfo();
                firstLogInfoModify.FirstRunTime = allocateParameter.CreateTime;
                alocatLogInfos[allocateParameter.AllocateLogId] = firstLogInfoModify;
            }
            //获取实际失败数,通过DataEntityIndex进行查重
            HashSet<int> failureSet = new HashSet<int>();
            HashSet<string> idSet = new HashSet<string>();
            // Error ids are collected so a success reported for the same id is not counted;
            // failures are deduplicated by DataEntityIndex as elsewhere.
            foreach (var error in result.ValidationErrors)
            {
                string billPkIdStr = GetTrueBillPkId(ctx, error, allocateParameter, result);
                idSet.Add(billPkIdStr);

                if (!failureSet.Contains(error.DataEntityIndex))
                {
                    failureSet.Add(error.DataEntityIndex);
                    failCount++;                   
                }                
            }
            foreach (OperateResult p in result.OperateResult)
            {
                if (p.SuccessStatus)
                {
                    //未被失败记录,成功记录？
                    if (!idSet.Contains(p.PKValue))
                    {
                        successCount++;                       
                    }
                }
                else if (!failureSet.Contains(p.DataEntityIndex))
                {
                    failureSet.Add(p.DataEntityIndex);
                    failCount++;                    
                }
            }

            // Stored totals of 8 successes and 2 failures plus this batch's 5 successes and 1 new
            // failed index give 13 and 3, status P and a remark total of 16.
            alocatLogInfos[allocateParameter.AllocateLogId].FailCount = failCount;
            alocatLogInfos[allocateParameter.AllocateLogId].SuccessCount = successCount;
            // Elapsed time is measured from the first batch's CreateTime, not from this call.
            beginTime = alocatLogInfos[allocateParameter.AllocateLogId].FirstRunTime;
            //实际成功数
            
            if (failCount == 0)
            {
                isSuccessStatus = "S";
            }
            else if (successCount > 0)
            {
                isSuccessStatus = "P";
            }
            List<string> sqlCollection = new List<string>();
            string summaryMess = "";
            //如果是反分配
            if (allocateParameter.AllocateType == BOSEnums.Enu_AllocateType.Recovery)
            {
                if (failCount + successCount == 0)
                {
                    summaryMess = ResManager.LoadKDString("没有可以取消分配的数据", "002002030029554", SubSystemType.SYS);
                }
                else
                {
                    summaryMess = string.Format(ResManager.LoadKDString("一共取消分配{0}条，成功{1}条，失败{2}条", "002002030029512", SubSystemType.SYS), failCount + successCount, successCount, failCount);
                }
            }
            else
            {
                if (failCount + successCount == 0)
                {
                    summaryMess = ResManager.LoadKDString("没有可以分配的数据", "002002030029552", SubSystemType.SYS);
                }
                else
                {
                    summaryMess = string.Format(ResManager.LoadKDString("一共分配{0}条，成功{1}条，失败{2}条", "002002030029028", SubSystemType.SYS), failCount + successCount, successCount, failCount);
                }
            }
            //执行机器名和上下文
            summaryMess += string.Format(ResManager.LoadKDString("。执行机器为{0},上下文ID为{1}", "002002030029759", SubSystemType.SYS), ctx.ComputerName, ctx.ContextId);
            // Run way defaults to "M". The execution type is "1" for Allocate and "5" for
            // Recovery.
            var runWay = allocateParameter.RunWay;
            if (string.IsNullOrEmpty(runWay))
            {
                runWay = "M";
            }
            string excuteType = string.Empty;
            if (allocateParameter.AllocateType == BOSEnums.Enu_AllocateType.Allocate)
            {
                excuteType = AllocateLogger.AllocateExcuteType;
            }
            else if (allocateParameter.AllocateType == BOSEnums.Enu_AllocateType.Recovery)
            {
                excuteType = AllocateLogger.CancelAllocateExcuteType;
            }
            // Run way, status, elapsed time, user id and execution type go into one header update,
            // sent in the same batch as the 2052 remark.
            string runTime = string.Format(@"update T_ORG_AUTOALLOCLOGINFO set FRUNWAY='{0}',FRUNSTATUS='{1}',FUSEDTIME=TO_DATE('{2}','yyyy-MM-dd hh:mm:ss') ,FALLOCATEID={4},FEXCUTETYPE={5} where FID={3};"
                , EscapeSqlText(runWay), isSuccessStatus, GetTime(DateTime.Now - beginTime), allocateParameter.AllocateLogId, ctx.UserId, excuteType);
            string summaryinfo = string.Format(@"update T_ORG_AUTOALLOCLOGINFO_L set FREMARK='{0}' where FID={1} AND FLOCALEID=2052;"
                , EscapeSqlText(summaryMess), allocateParameter.AllocateLogId);

            sqlCollection.Add(runTime);
            sqlCollection.Add(summaryinfo);
            dbSerive.ExecuteBatch(ctx, sqlCollection);
        }

        private static string GetTime(TimeSpan span)
        {
            // Parses the duration text as a time of day on today's date: a span of 00:05:30
            // becomes today at 00:05:30. When the text does not parse, today at midnight is
            // returned; the result feeds TO_DATE for FUSEDTIME.
            string timeStr = span.ToString();
            DateTime fDate;
            if (!DateTime.TryParse(timeStr, out fDate))
            {
                return DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                return fDate.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        private static string EscapeSqlText(string value)
        {
            // Doubles single quotes for values placed inside SQL string literals, so it's becomes
            // it''s; null is returned as null.
            return value == null ? value : value.Replace("'", "''");
        }

        //查询设置参数是否记录功能
        public static bool IsRecordSuccessLogDetails(Context ctx)
        {
            // Returns the isRecordSuccess flag of the "AutoAllocLogBackupCount" JSON user
            // parameter, false when the parameter or key is absent.
            var param = ServiceHelper.GetService<IUserParameterService>();
            var saveParam = param.Load(ctx, "AutoAllocLogBackupCount");
            var jsonParam = KDObjectConverter.DeserializeObject<JSONObject>(saveParam);
            var isRecordSuccess = false;//是否记录成功日志，默认：否
            if (jsonParam != null)
            {
                jsonParam.TryGetValue("isRecordSuccess", false, out isRecordSuccess);                
            }            
            return isRecordSuccess;
        }

        /// <summary>
        /// 取当前分配的真正单据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="vlError"></param>
        /// <param name="allocateParameter"></param>
        private static string GetTrueBillPkId(Context ctx, ValidationErrorInfo vlError, AllocateParameter allocateParameter, IOperationResult opResult)
        {
            // Maps a validation error's BillPKID to the header id when the error points at an
            // entry field; form metadata is loaded again on each call.
            var metaService = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata formDataMetadata = metaService.Load(ctx, allocateParameter.BusinessInfo.GetForm().Id) as FormMetadata;
            var businessInfo = formDataMetadata.BusinessInfo;
            var form = businessInfo.GetForm();
            Entity rootEntity = formDataMetadata.BusinessInfo.RootTable.Entity;

            string displayToFieldKey = vlError.DisplayToFieldKey;
            string billPkId = vlError.BillPKID;
            bool isInBillPkId = false;
            //是否是单据体的字段
            if (String.Compare(displayToFieldKey, billPkId, StringComparison.OrdinalIgnoreCase) == 0)
            {
                //billPkId的错误信息，直接查错误
                isInBillPkId = true;
            }
            else
            {
                // A header-level error, whose DisplayToFieldKey equals BillPKID or a root-entity
                // column name, keeps BillPKID unchanged.
                foreach (Field rootField in rootEntity.Fields)
                {
                    if (String.Compare(rootField.FieldName, displayToFieldKey, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        isInBillPkId = true;
                        break;
                    }
                }
            }
            if (!isInBillPkId)
            {
                Entity entity = new Entity();
                // Finds the entry holding a field whose key equals DisplayToFieldKey. The break
                // leaves only the field loop, so a later entry with the same key replaces the
                // match. With no match, the placeholder Entity has no EntryName and BillPKID is
                // returned.
                foreach (Entity loopEntity in formDataMetadata.BusinessInfo.Entrys)
                {
                    foreach (Field f in loopEntity.Fields)
                    {
                        if (string.Compare(f.Key, displayToFieldKey, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            entity = loopEntity;
                            break;
                        }
                    }
                }
                string entityName = entity.EntryName;
                if (string.IsNullOrEmpty(entityName))
                {
                    return billPkId;
                }
                // Scans the operation's rows for an entry row whose Id equals BillPKID, ignoring
                // case, and returns that row's header Id; an error on entry row 5001 inside header
                // 100 yields "100". With no matching row, BillPKID is returned unchanged.
                foreach (var ci in opResult.Rows)
                {
                    if (DynamicObjectUtils.Contains(ci.DataEntity, entityName))
                    {
                        object currentEntityData = ci.DataEntity[entityName];
                        if (currentEntityData is Kingdee.BOS.Orm.DataEntity.DynamicObjectCollection)
                        {
                            if (currentEntityData != null)
                            {
                                foreach (DynamicObject subEntityRow in (DynamicObjectCollection)currentEntityData)
                                {
                                    object tempValue = new object();
                                    bool isGetValue = subEntityRow.TryGetValue("Id", ref tempValue);
                                    if (isGetValue && tempValue != null)
                                    {
                                        string billPkIdInDataEntity = tempValue.ToString();
                                        if (string.Compare(billPkIdInDataEntity, billPkId, StringComparison.OrdinalIgnoreCase) == 0)
                                        {
                                            billPkId = Convert.ToString(ci.DataEntity["Id"]);
                                            return billPkId;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return billPkId;
        }

        private static string GetMasterFieldPropertyName(AllocateParameter allocateParameter)
        {
            // Returns the master-id property name, or an empty string at the first absent
            // parameter, business info, form or property. An empty name turns off the Recovery id
            // remapping.
            var masterIdFieldName = string.Empty;
            if (allocateParameter == null)
            {
                return masterIdFieldName;
            }
            var businessInfo = allocateParameter.BusinessInfo;
            if (businessInfo == null)
            {
                return masterIdFieldName;
            }

           var form  = businessInfo.GetForm();
            if(form == null)
            {
                return masterIdFieldName;
            }
            var masterPkFieldDynamicProperty = form.MasterIdDynamicProperty;
            if (masterPkFieldDynamicProperty == null)
            {
                return masterIdFieldName;
            }
            masterIdFieldName = masterPkFieldDynamicProperty.Name;
            return masterIdFieldName;
        }

        private static string GetNumberFieldPropertyName(AllocateParameter allocateParameter)
        {
            // Returns the number field's property name, or an empty string when parameter,
            // business info, form or field is absent. The Recovery remapping compares result
            // numbers against values read through this property.
            var numberFieldPropertyName = string.Empty;
            if (allocateParameter == null)
            {
                return numberFieldPropertyName;
            }
            var businessInfo = allocateParameter.BusinessInfo;
            if (businessInfo == null)
            {
                return numberFieldPropertyName;
            }

            var form = businessInfo.GetForm();
            if (form == null)
            {
                return numberFieldPropertyName;
            }
            var numberFieldKey = form.NumberFieldKey;
            var numberField = businessInfo.GetField(numberFieldKey);
            if (numberField == null)
            {
                return numberFieldPropertyName;
            }
            numberFieldPropertyName = numberField.PropertyName;
            return numberFieldPropertyName;
        }
        #endregion
    }
}

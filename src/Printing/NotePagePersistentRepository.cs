/*
 * Stores and reads paged print data, and tracks cross-site print tasks, with parameterized SQL
 * through DBUtils under the Context given to the constructor. Normal printing keeps one task
 * record per TaskId and persistence type in T_BOS_PRINTTASKENTRY, plus one row per page in
 * T_BOS_PRINTTASKDETAIL. SavePageData writes these, LoadPrintData and GetTaskPageTotalCount read
 * them, and DeletePageData or ClearNormalPage removes them, page rows first. Cross-site printing
 * starts with CreatePrintCrossTask, whose returned id later serves as PrintCrossId for entries,
 * status, progress and reads. Expired cross-site tasks are removed through the business data
 * service.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Transactions;

namespace Kingdee.BOS.App.Core.Printing
{
    /// <summary>
    /// 打印任务分页数据仓储类
    /// </summary>
    internal class NotePagePersistentRepository
    {
        /// <summary>
        /// Passed to every DBUtils call and service call below; it also supplies the user id that
        /// CreatePrintCrossTask records as creator.
        /// </summary>
        private readonly Context Ctx;
        public NotePagePersistentRepository(Context ctx)
        {
            Ctx = ctx;
        }

        /// <summary>
        ///  保存分页打印数据
        /// </summary>
        /// <param name="pagePersistentInfo"></param>
        /// <returns></returns>
        public ResultInfo SavePageData(NotePagePersistentInfo pagePersistentInfo)
        {
            // The three checks run in order and report the first problem as a failed ResultInfo
            // rather than throwing, so nothing is written unless all three pass.
            if (pagePersistentInfo == null)
            {
                return new ResultInfo("NotePagePersistentInfo is null", false);
            }
            if (pagePersistentInfo.TaskId.IsNullOrEmptyOrWhiteSpace())
            {
                return new ResultInfo("TaskId is null or TaskId is WhiteSpace Only", false);
            }
            if (pagePersistentInfo.PrintData == null || !pagePersistentInfo.PrintData.Any())
            {
                return new ResultInfo("PrintData is null or PrintDataList is Empty", false);
            }
            // Collects the optional task-record insert and one insert per page, so that everything
            // reaches the database in a single ExecuteBatch call.
            List<SqlObject> sqlObjectList = new List<SqlObject>();

            // 保存任务记录
            SqlObject sqlObjectPage = this.CreateSaveRecordSqlObj(pagePersistentInfo);
            // A null statement means a record for this TaskId and persistence type already exists,
            // so only page rows are queued; calling SavePageData again for the same task adds more
            // pages under the existing record.
            if (sqlObjectPage != null) { sqlObjectList.Add(sqlObjectPage); }

            // FENTRYID carries the TaskId and links each page row to its task record; the detail
            // delete and both page queries filter on it.
            string sql = @"INSERT INTO T_BOS_PRINTTASKDETAIL(FENTRYID,FDETAILID,FSEQ,FPRINTDATA)
                VALUES(@FENTRYID,@FDETAILID,@FSEQ,@FPRINTDATA);";

            for (int i = 0; i < pagePersistentInfo.PrintData.Count; i++)
            {
                var pageInfo = pagePersistentInfo.PrintData[i];
                // Null pages are skipped with no message, so the batch can end up holding only the
                // record insert, or no statements at all when the record already exists.
                if (pageInfo == null) { continue; }
                var inputParams = new List<SqlParam>();
                SqlObject sqlObj = new SqlObject(sql, inputParams);
                inputParams.Add(new SqlParam("@FENTRYID", KDDbType.String, pagePersistentInfo.TaskId));
                // Each page row gets its own GUID as FDETAILID, so saving the same page number
                // twice stores two rows rather than replacing the first.
                inputParams.Add(new SqlParam("@FDETAILID", KDDbType.String, Guid.NewGuid().ToString()));
                // Item1 becomes FSEQ. LoadPrintData selects by an FSEQ range and
                // GetTaskPageTotalCount reports MAX(FSEQ), so these numbers drive both results.
                inputParams.Add(new SqlParam("@FSEQ", KDDbType.Int32, pageInfo.Item1));
                inputParams.Add(new SqlParam("@FPRINTDATA", KDDbType.StringNVarChar, pageInfo.Item2));
                sqlObjectList.Add(sqlObj);
            }
            try
            {
                // Any exception from the batch is logged and turned into a failed ResultInfo
                // carrying message and stack trace; the caller never sees the exception itself.
                DBUtils.ExecuteBatch(Ctx, sqlObjectList);
                return new ResultInfo();
            }
            catch (Exception ex)
            {
                Kingdee.BOS.Log.Logger.Error("NotePagePersistentRepository.SavePrintData", ex.Message, ex);
                return new ResultInfo(string.Format("Msg:{0}\r\n StackTrace:{1}", ex.Message, ex.StackTrace), false);
            }
        }

        /// <summary>
        /// 生成保存任务记录的SQLObject
        /// </summary>
        /// <param name="pagePersistentInfo"></param>
        /// <returns></returns>
        private SqlObject CreateSaveRecordSqlObj(NotePagePersistentInfo pagePersistentInfo)
        {
            // 分页任务存在则不替换
            string sqlPage = "SELECT FID FROM T_BOS_PRINTTASKENTRY WHERE FENTRYID=@FENTRYID AND FPERSISTENTTYPE=@FPERSISTENTTYPE";
            // The lookup runs at once against the database, while the insert built below is only
            // returned and runs later inside SavePageData's batch.
            var inputParamPage = new List<SqlParam>();
            inputParamPage.Add(new SqlParam("@FENTRYID", KDDbType.String, pagePersistentInfo.TaskId));
            // The enum is stored as a byte. The delete and cleanup statements use the same cast,
            // so their filters match the rows written here.
            inputParamPage.Add(new SqlParam("@FPERSISTENTTYPE", KDDbType.Byte, (byte)pagePersistentInfo.PersistentType));
            using (IDataReader reader = DBUtils.ExecuteReader(Ctx, sqlPage, inputParamPage))
            {
                if (reader.Read())
                {
                    return null;    // 分页任务已经保存过了
                }
            }

            // FCREATEDATE comes from the database's NOW(); ClearNormalPage compares it with a
            // cutoff derived from the caller's date.
            string sql = @"INSERT INTO T_BOS_PRINTTASKENTRY(FID, FENTRYID, FPERSISTENTTYPE, FCREATEDATE)
                VALUES(@FID, @FENTRYID,  @FPERSISTENTTYPE, NOW())";

            var inputParams = new List<SqlParam>();
            // FID is a fresh GUID that nothing else here reads; the record is found by FENTRYID
            // plus persistence type.
            inputParams.Add(new SqlParam("@FID", KDDbType.String, Guid.NewGuid().ToString()));
            inputParams.Add(new SqlParam("@FENTRYID", KDDbType.String, pagePersistentInfo.TaskId));
            inputParams.Add(new SqlParam("@FPERSISTENTTYPE", KDDbType.Byte, (byte)pagePersistentInfo.PersistentType));
            SqlObject sqlObj = new SqlObject(sql, inputParams);
            return sqlObj;
        }

        /// <summary>
        /// 删除分页打印数据
        /// </summary>
        /// <param name="pagePersistentInfoList"></param>
        public ResultInfo DeletePageData(List<NotePagePersistentInfo> pagePersistentInfoList)
        {
            // Only a null list fails here; an empty list passes every later step and ends in
            // ExecuteBatch with no statements.
            if (pagePersistentInfoList == null)
            {
                return new ResultInfo("NotePagePersistentInfo is null", false);
            }

            // notice gets one line per rejected entry, labelled with a 1-based index. Any line
            // cancels the whole delete: for entries [valid, blank TaskId] the result reads
            // "Index:2, ..." and the valid task is not deleted either.
            StringBuilder notice = new StringBuilder();
            List<SqlObject> delSqlObjLst = new List<SqlObject>();
            for (int i = 0; i < pagePersistentInfoList.Count; i++)
            {
                NotePagePersistentInfo pagePersistentInfo = pagePersistentInfoList[i];
                // Null entries are skipped with no notice and do not block the delete.
                if (pagePersistentInfo == null) { continue; }
                if (pagePersistentInfo.TaskId.IsNullOrEmptyOrWhiteSpace())
                {
                    notice.AppendLine(string.Format("Index:{0}, TaskId is null or TaskId is WhiteSpace Only", i + 1));
                    continue;
                }
                switch (pagePersistentInfo.PersistentType)
                {
                    // LocalDB is the only supported type; every other value adds a notice and so
                    // blocks the batch.
                    case PagePersistentType.LocalDB:
                        {
                            delSqlObjLst.AddRange(CreateDeletePageSqlObjects(pagePersistentInfo));
                            continue;
                        }
                    default:
                        {
                            notice.AppendLine(string.Format("Index:{0}, Input NotePagePersistentInfo is Not Supported By Currenct PersistentType, TaskId:{1}, PersistentType:{2}",
                                i + 1, pagePersistentInfo.TaskId, pagePersistentInfo.PersistentType));
                            continue;
                        }
                }
            }

            // All-or-nothing: the batch runs only when every non-null entry passed validation.
            if (notice.Length > 0)
            {
                return new ResultInfo(notice.ToString(), false);
            }

            try
            {
                DBUtils.ExecuteBatch(Ctx, delSqlObjLst);
                return new ResultInfo();
            }
            catch (Exception ex)
            {
                Kingdee.BOS.Log.Logger.Error("NotePagePersistentRepository.DeletePageData", ex.Message, ex);
                return new ResultInfo(string.Format("Msg:{0}\r\n StackTrace:{1}", ex.Message, ex.StackTrace), false);
            }
        }

        /// <summary>
        /// Shared by DeletePageData and ClearNormalPage. The page-row delete comes before the
        /// task-record delete, so when a batch stops partway, the record is still there and the
        /// task can be cleaned up again.
        /// </summary>
        internal static List<SqlObject> CreateDeletePageSqlObjects(NotePagePersistentInfo pagePersistentInfo)
        {
            var lstObj = new List<SqlObject>() {
                CreateDeletePageDataSqlObj(pagePersistentInfo),
                CreateDeleteRecordSqlObj(pagePersistentInfo)
            };
            return lstObj;
        }

        /// <summary>
        /// Matches on FENTRYID alone, because the page rows written by SavePageData carry no
        /// persistence type.
        /// </summary>
        private static SqlObject CreateDeletePageDataSqlObj(NotePagePersistentInfo pagePersistentInfo)
        {
            var inputParams = new List<SqlParam>();
            inputParams.Add(new SqlParam("@FENTRYID", KDDbType.String, pagePersistentInfo.TaskId));
            SqlObject sqlObj = new SqlObject("DELETE FROM T_BOS_PRINTTASKDETAIL WHERE FENTRYID = @FENTRYID", inputParams);
            return sqlObj;
        }

        /// <summary>
        /// Matches both TaskId and type, the same pair that CreateSaveRecordSqlObj checks before
        /// inserting a record.
        /// </summary>
        private static SqlObject CreateDeleteRecordSqlObj(NotePagePersistentInfo pagePersistentInfo)
        {
            var inputParams = new List<SqlParam>();
            inputParams.Add(new SqlParam("@FENTRYID", KDDbType.String, pagePersistentInfo.TaskId));
            inputParams.Add(new SqlParam("@FPERSISTENTTYPE", KDDbType.Byte, (byte)pagePersistentInfo.PersistentType));
            SqlObject sqlObj = new SqlObject("DELETE FROM T_BOS_PRINTTASKENTRY WHERE FENTRYID = @FENTRYID AND FPERSISTENTTYPE = @FPERSISTENTTYPE", inputParams);
            return sqlObj;
        }

        /// <summary>
        /// 分页读取打印数据
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="startPageIdx">起始页, 页码肯定大于0 </param>
        /// <param name="pageCount">大于0</param>
        /// <returns></returns>
        public ResultInfo<DynamicObjectCollection> LoadPrintData(string taskId,
            int startPageIdx, int pageCount)
        {
            // BETWEEN includes both ends, so the upper bound is the last page index, not a count.
            // With startPageIdx 3 and pageCount 5, pages 3 to 7 are returned in FSEQ order.
            string sql = @"SELECT FSEQ,FPRINTDATA FROM T_BOS_PRINTTASKDETAIL  
                        WHERE FENTRYID=@FENTRYID AND FSEQ BETWEEN @PAGEIDX AND @PAGECOUNT ORDER BY FSEQ ";
            var inputParams = new List<SqlParam>();
            inputParams.Add(new SqlParam("@FENTRYID", KDDbType.StringNVarChar, taskId));
            inputParams.Add(new SqlParam("@PAGEIDX", KDDbType.Int32, startPageIdx));
            // Despite its name, @PAGECOUNT holds the computed end index startPageIdx + pageCount -
            // 1.
            inputParams.Add(new SqlParam("@PAGECOUNT", KDDbType.Int32, startPageIdx + pageCount - 1));
            try
            {
                DynamicObjectCollection resultList = DBUtils.ExecuteDynamicObject(Ctx, sql, null, null, CommandType.Text, inputParams.ToArray());
                // On success the message is null and the flag true; the rows carry FSEQ and
                // FPRINTDATA for the caller to render.
                return new ResultInfo<DynamicObjectCollection>(null, resultList, true);
            }
            catch (Exception ex)
            {
                BOS.Log.Logger.Error("NotePagePersistentRepository.SavePrintData", ex.Message, ex);
                return new ResultInfo<DynamicObjectCollection>(string.Format("Msg:{0}\r\n StackTrace:{1}", ex.Message, ex.StackTrace), null, false);
            }
        }

        /// <summary>
        /// 获取任务打印数据总条数
        /// </summary>
        /// <returns></returns>
        public ResultInfo<DynamicObjectCollection> GetTaskPageTotalCount(List<string> taskIdList)
        {
            if (taskIdList == null || !taskIdList.Any())
            {
                return new ResultInfo<DynamicObjectCollection>("taskIdList is null or empty", null, false);
            }
            string[] taskIdParams = taskIdList.ToArray();
            // MAX(FSeq) per task is taken as the page total, which assumes pages are numbered up
            // from 1; a task with no page rows yields no row at all.
            StringBuilder sql = new StringBuilder("SELECT FEntryId AS FTaskId, Max(FSeq) as FSeq FROM T_BOS_PRINTTASKDETAIL TPage ");
            List<SqlParam> inputParams = new List<SqlParam>();
            // A single id uses a plain equality filter. Two or more ids are joined through a
            // generated table parameter, so the SQL text does not grow with the list.
            if (taskIdParams.Length == 1)
            {
                sql.Append(" WHERE FENTRYID=@FENTRYID");
                inputParams.Add(new SqlParam("@FENTRYID", KDDbType.StringNVarChar, taskIdList[0]));
            }
            else
            {
                string paramName = "@FID";
                // GetSqlWithCardinality is given the id count and the parameter name and returns
                // the table expression that is joined as TPk with an FID column.
                string sqlWithCardinality = StringUtils.GetSqlWithCardinality(taskIdParams.Length, paramName, 2);
                sql.AppendFormat(" INNER JOIN {0} TPk ON TPage.FEntryId = TPk.FID", sqlWithCardinality);
                // The whole id array is bound as one Object parameter, which feeds the generated
                // table expression.
                inputParams.Add(new SqlParam(paramName, KDDbType.Object, taskIdParams));
            }

            // Grouping yields one row per task, read by the caller as FTaskId and FSeq.
            sql.Append(" GROUP BY FEntryId");
            try
            {
                DynamicObjectCollection retList = DBUtils.ExecuteDynamicObject(Ctx, sql.ToString(), null, null, CommandType.Text, inputParams.ToArray());
                return new ResultInfo<DynamicObjectCollection>(null, retList, true);
            }
            catch (Exception ex)
            {
                Kingdee.BOS.Log.Logger.Error("NotePagePersistentRepository.GetTaskPageTotalCount", ex.Message, ex);
                return new ResultInfo<DynamicObjectCollection>(string.Format("Msg:{0}\r\n StackTrace:{1}", ex.Message, ex.StackTrace), null, false);
            }
        }

        /// <summary>
        /// 清理普通打印分页数据
        /// </summary>
        internal ResultInfo ClearNormalPage(DateTime curDate)
        {
            // The cutoff is exactly 24 hours before curDate, and the filter below is strict, so
            // with curDate at noon, only records created before noon of the previous day are
            // removed.
            DateTime beforeDate = curDate.AddDays(-1);  // 超过1天，就觉得是过期的了
            var inputParams = new List<SqlParam>();
            inputParams.Add(new SqlParam("@FCREATEDATE", KDDbType.DateTime, beforeDate));
            inputParams.Add(new SqlParam("@FPERSISTENTTYPE", KDDbType.Byte, (byte)PagePersistentType.LocalDB));
            List<NotePagePersistentInfo> updatePeristentList = new List<NotePagePersistentInfo>();
            // The reader is fully consumed and disposed before any delete runs, so the query and
            // the deletes never share an open reader.
            using (IDataReader reader = DBUtils.ExecuteReader(Ctx,
                "SELECT FENTRYID FROM T_BOS_PRINTTASKENTRY WHERE FCREATEDATE < @FCREATEDATE  AND FPERSISTENTTYPE = @FPERSISTENTTYPE", inputParams))
            {
                while (reader.Read())
                {
                    string entryId = DBReaderUtils.GetString(reader, "FENTRYID");
                    // Each expired TaskId is rebuilt as a LocalDB info object, so the shared
                    // delete builders can match both the page rows and the record.
                    updatePeristentList.Add(new NotePagePersistentInfo(entryId, PagePersistentType.LocalDB));
                }
            }
            // When nothing has expired, success is returned without opening a transaction.
            if (!updatePeristentList.Any())
            {
                return new ResultInfo();
            }
            List<SqlObject> dataSqlObjects = new List<SqlObject>();
            foreach (var persistentInfo in updatePeristentList)
            {
                dataSqlObjects.AddRange(CreateDeletePageSqlObjects(persistentInfo));
            }
            try
            {
                // RequiresNew gives the deletes a transaction of their own, separate from any
                // ambient one; Complete is reached only when the whole batch succeeds.
                using (var scope = new KDTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    DBUtils.ExecuteBatch(Ctx, dataSqlObjects);
                    scope.Complete();
                }
                return new ResultInfo();
            }
            catch (Exception e)
            {
                Logger.Error("MoveRptPrintBookRepository.ClearExpiredPage", e.Message, e);
                // Unlike the other methods, this failure result carries only the exception
                // message, without the stack trace.
                return new ResultInfo(e.Message, false);
            }
        }

        /// <summary>
        /// 创建打印跨站任务
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public string CreatePrintCrossTask(PrintCrossParameter parameter)
        {
            // FSTATUS is stored as the status enum's integer written as text; GetPrintCrossTask
            // and GetPrintTaskEntryStatus read it back in that form.
            string sql = @"INSERT INTO T_BOS_PRINTCROSSTASK(FID, FFORMID, FSCHEMEID, FSTATUS, FTOTALITEMCOUT, FCREATORID, FCREATEDATE)
                VALUES(@FID, @FFORMID, @FSCHEMEID, @FSTATUS, @FTOTALITEMCOUT, @FCREATORID, NOW())";
            var inputParams = new List<SqlParam>();
            var dbService = ServiceHelper.GetService<IDBService>();
            // A single sequence value serves both as the new row's FID and as the return value,
            // which callers later pass back as PrintCrossId.
            string[] fid = dbService.GetSequenceString(1);
            inputParams.Add(new SqlParam("@FID", KDDbType.String, fid[0]));
            inputParams.Add(new SqlParam("@FFORMID", KDDbType.String, parameter.FormId));
            inputParams.Add(new SqlParam("@FSCHEMEID", KDDbType.String, parameter.SchemeId));
            inputParams.Add(new SqlParam("@FSTATUS", KDDbType.String, ((int)parameter.Status).ToString()));
            inputParams.Add(new SqlParam("@FTOTALITEMCOUT", KDDbType.Int32, parameter.TotalItemCount));
            inputParams.Add(new SqlParam("@FCREATORID", KDDbType.Int32, Ctx.UserId));
            DBUtils.Execute(Ctx, sql, inputParams);
            return fid[0];
        }

        /// <summary>
        /// 更新打印跨站任务状态
        /// </summary>
        /// <param name="parameter"></param>
        public void UpdatePrintCrossTaskStatus(PrintCrossParameter parameter)
        {
            if (parameter == null) { return; }
            string sql = string.Empty;
            var inputParams = new List<SqlParam>();
            // Only PrintError writes FERRORMSG, with a null message stored as an empty string;
            // other statuses leave any earlier error text in place.
            if (parameter.Status == BackgroundPrintTaskStatus.PrintError)
            {
                sql = "UPDATE T_BOS_PRINTCROSSTASK SET FSTATUS=@FSTATUS, FERRORMSG=@FERRORMSG WHERE FID=@FID";
                inputParams.Add(new SqlParam("@FSTATUS", KDDbType.String, ((int)parameter.Status).ToString()));
                inputParams.Add(new SqlParam("@FERRORMSG", KDDbType.StringNVarChar, parameter.ErrorMsg == null ? string.Empty : parameter.ErrorMsg));
                inputParams.Add(new SqlParam("@FID", KDDbType.String, parameter.PrintCrossId));
            }
            else
            {
                sql = "UPDATE T_BOS_PRINTCROSSTASK SET FSTATUS=@FSTATUS WHERE FID=@FID";
                inputParams.Add(new SqlParam("@FSTATUS", KDDbType.String, ((int)parameter.Status).ToString()));
                inputParams.Add(new SqlParam("@FID", KDDbType.String, parameter.PrintCrossId));
            }
            DBUtils.Execute(Ctx, sql, inputParams);
        }

        /// <summary>
        /// 获取打印任务状态
        /// </summary>
        /// <param name="printCrossID"></param>
        public string GetPrintTaskEntryStatus(string printCrossID)
        {
            string sql = "SELECT FSTATUS FROM T_BOS_PRINTCROSSTASK WHERE FID=@FID";
            var inputParams = new List<SqlParam>();
            inputParams.Add(new SqlParam("@FID", KDDbType.String, printCrossID));
            DynamicObjectCollection dycResults = DBUtils.ExecuteDynamicObject(Ctx, sql, null, null, CommandType.Text, inputParams.ToArray());
            // An unknown id yields an empty string; otherwise the first row's status text is
            // returned, for example "3" for an enum value of 3.
            if (dycResults.IsEmpty())
            {
                return string.Empty;
            }
            return Convert.ToString(dycResults.First()["FSTATUS"]);
        }

        /// <summary>
        /// 创建打印跨站任务子表
        /// </summary>
        /// <param name="printCrossEntry"></param>
        /// <returns></returns>
        public string CreatePrintCrossTaskEntry(PrintCrossEntry printCrossEntry)
        {
            // FID holds the parent cross-task id, so several entries can share it; FTASKID gets a
            // fresh sequence value, which is returned. FACTIONID is what GetPrintCrossTaskIds
            // searches on.
            string sql = @"INSERT INTO T_BOS_PRINTCROSSTASKENTRY(FID, FTASKID,FACTIONID)
                VALUES(@FID, @FTASKID,@FACTIONID)";
            var inputParams = new List<SqlParam>();
            var dbService = ServiceHelper.GetService<IDBService>();
            string[] fid = dbService.GetSequenceString(1);
            inputParams.Add(new SqlParam("@FID", KDDbType.String, printCrossEntry.PrintCrossId));
            inputParams.Add(new SqlParam("@FTASKID", KDDbType.String, fid[0]));
            inputParams.Add(new SqlParam("@FACTIONID", KDDbType.String, printCrossEntry.ActionKey));
            DBUtils.Execute(Ctx, sql, inputParams);
            return fid[0];
        }

        /// <summary>
        /// 保存打印跨站分页数据
        /// </summary>
        /// <param name="printCrossDetail"></param>
        /// <returns></returns>
        public ResultInfo SaveCrossTaskPageData(PrintCrossDetail printCrossDetail)
        {
            // Missing input returns null instead of a failed ResultInfo, so callers have to check
            // for null before reading the result.
            if (printCrossDetail == null || printCrossDetail.PrintData == null)
            {
                return null;
            }
            // The tuple holds start page (Item1), end page (Item2) and data file name (Item3), so
            // each row covers a page range kept in one file.
            var tupleData = printCrossDetail.PrintData;
            string sql = @"INSERT INTO T_BOS_PRINTCROSSTASKDETAIL(FTASKID,FDETAILID,FACTIONID,FSTARTSEQ,FENDSEQ,FPRINTDATAFILENAME)
                VALUES(@FTASKID,@FDETAILID,@FACTIONID,@FSTARTSEQ,@FENDSEQ,@FPRINTDATAFILENAME);";
            var dbService = ServiceHelper.GetService<IDBService>();
            string[] fid = dbService.GetSequenceString(1);
            var inputParams = new List<SqlParam>();
            inputParams.Add(new SqlParam("@FTASKID", KDDbType.String, printCrossDetail.TaskId));
            // FDETAILID is a new sequence value; GetNotePrintFilesByFileId later looks up the file
            // name by this id.
            inputParams.Add(new SqlParam("@FDETAILID", KDDbType.String, fid[0]));
            inputParams.Add(new SqlParam("@FACTIONID", KDDbType.String, printCrossDetail.ActionKey));
            inputParams.Add(new SqlParam("@FSTARTSEQ", KDDbType.Int32, tupleData.Item1));
            inputParams.Add(new SqlParam("@FENDSEQ", KDDbType.Int32, tupleData.Item2));
            inputParams.Add(new SqlParam("@FPRINTDATAFILENAME", KDDbType.StringNVarChar, tupleData.Item3));

            try
            {
                DBUtils.Execute(Ctx, sql, inputParams);
                return new ResultInfo();
            }
            catch (Exception ex)
            {
                Kingdee.BOS.Log.Logger.Error("NotePagePersistentRepository.SaveCrossTaskPageData", ex.Message, ex);
                return new ResultInfo(string.Format("Msg:{0}\r\n StackTrace:{1}", ex.Message, ex.StackTrace), false);
            }
        }

        /// <summary>
        /// 获取打印跨站总页数
        /// </summary>
        /// <param name="taskIdList"></param>
        /// <returns></returns>
        public ResultInfo<DynamicObjectCollection> GetCrossTaskPageTotalCount(List<string> taskIdList)
        {
            if (taskIdList == null || !taskIdList.Any())
            {
                return new ResultInfo<DynamicObjectCollection>("taskIdList is null or empty", null, false);
            }
            // Duplicates are removed first, so each id produces only one IN parameter or one
            // table-parameter entry.
            string[] taskIdParams = taskIdList.Distinct().ToArray();
            // MAX(FENDSEQ) per action is the highest end page saved. The columns are aliased
            // FTaskId and FSeq to match GetTaskPageTotalCount's output.
            StringBuilder sql = new StringBuilder("SELECT FACTIONID AS FTaskId, MAX(FENDSEQ) as FSeq FROM T_BOS_PRINTCROSSTASKDETAIL TPage ");
            List<SqlParam> inputParams = new List<SqlParam>();
            // One id uses equality, 2 to 50 ids use an IN list of numbered parameters, and more
            // than 50 use a generated table parameter. For three ids the list reads
            // "@FACTIONID0,@FACTIONID1,@FACTIONID2".
            if (taskIdParams.Length == 1)
            {
                sql.Append(" WHERE FACTIONID= @FACTIONID ");
                // Reading taskIdList[0] is equivalent here, because after Distinct a length of 1
                // means every entry equals that one id.
                inputParams.Add(new SqlParam("@FACTIONID", KDDbType.StringNVarChar, taskIdList[0]));
            }
            else if (taskIdParams.Length <= 50)
            {
                string[] paramNames = new string[taskIdParams.Length];
                for (int i = 0; i < taskIdParams.Length; i++)
                {
                    paramNames[i] = "@FACTIONID" + i;
                    inputParams.Add(new SqlParam(paramNames[i], KDDbType.StringNVarChar, taskIdParams[i]));
                }
                sql.Append(string.Format(" WHERE FACTIONID in ({0})", string.Join(",", paramNames)));
            }
            else
            {
                string paramName = "@FID";
                string sqlWithCardinality = StringUtils.GetSqlWithCardinality(taskIdParams.Length, paramName, 2);
                sql.AppendFormat(" INNER JOIN {0} TPk ON TPage.FACTIONID = TPk.FID ", sqlWithCardinality);
                inputParams.Add(new SqlParam(paramName, KDDbType.Object, taskIdParams));
            }

            sql.Append(" GROUP BY FACTIONID");
            try
            {
                DynamicObjectCollection retList = DBUtils.ExecuteDynamicObject(Ctx, sql.ToString(), null, null, CommandType.Text, inputParams.ToArray());
                return new ResultInfo<DynamicObjectCollection>(null, retList, true);
            }
            catch (Exception ex)
            {
                Kingdee.BOS.Log.Logger.Error("NotePagePersistentRepository.GetTaskPageTotalCount", ex.Message, ex);
                return new ResultInfo<DynamicObjectCollection>(string.Format("Msg:{0}\r\n StackTrace:{1}", ex.Message, ex.StackTrace), null, false);
            }
        }

        /// <summary>
        /// 加载打印跨站数据
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="startPageIdx"></param>
        /// <param name="endPageIdx"></param>
        /// <returns></returns>
        public DynamicObjectCollection GetCrossTaskPrintDataByPage(string taskId, int startPageIdx, int endPageIdx)
        {
            // Returns every detail row of the action in FSTARTSEQ order, so the caller can walk
            // the page ranges in sequence.
            string sql = "SELECT FSTARTSEQ,FENDSEQ,FDETAILID,FPRINTDATAFILENAME  FROM T_BOS_PRINTCROSSTASKDETAIL WHERE FACTIONID=@FACTIONID  ORDER BY FSTARTSEQ ";
            var inputParams = new List<SqlParam>();
            inputParams.Add(new SqlParam("@FACTIONID", KDDbType.StringNVarChar, taskId));
            try
            {
                DynamicObjectCollection retList = DBUtils.ExecuteDynamicObject(Ctx, sql, null, null, CommandType.Text, inputParams.ToArray());
                return retList;
            }
            catch (Exception ex)
            {
                Kingdee.BOS.Log.Logger.Error("NotePagePersistentRepository.GetCrossTaskPrintDataByPage", ex.Message, ex);
                // On failure the error is logged and null is returned, so callers cannot tell a
                // failure from an absent result without a null check.
                return null;
            }
        }

        /// <summary>
        /// 获取报表打印跨站任务，通过任务Ids
        /// </summary>
        /// <param name="taskIds"></param>
        /// <returns></returns>
        public DynamicObjectCollection GetPrintCrossTaskIds(string[] taskIds)
        {
            DynamicObjectCollection dycCrossTaskIds = null;
            // A null or empty input returns null, not an empty collection.
            if (ListUtils.IsEmpty(taskIds))
            {
                return dycCrossTaskIds;
            }
            var inputParams = new List<SqlParam>();
            string sql = string.Empty;
            // Reassigning the parameter changes only the local reference; the caller's array keeps
            // its duplicates.
            taskIds = taskIds.Distinct().ToArray();
            // The same three forms as GetCrossTaskPageTotalCount: equality, a numbered IN list up
            // to 50, or a table-parameter join beyond that.
            if (taskIds.Length == 1)
            {
                sql = @"SELECT FID FROM T_BOS_PRINTCROSSTASKENTRY WHERE FACTIONID=@FACTIONID ";
                inputParams.Add(new SqlParam("@FACTIONID", KDDbType.String, taskIds[0]));
            }
            else if (taskIds.Length <= 50)
            {
                string[] paramNames = new string[taskIds.Length];
                for (int i = 0; i < taskIds.Length; i++)
                {
                    paramNames[i] = "@FACTIONID" + i;
                    inputParams.Add(new SqlParam(paramNames[i], KDDbType.String, taskIds[i]));
                }
                sql = string.Format(@"SELECT FID FROM T_BOS_PRINTCROSSTASKENTRY WHERE FACTIONID in ({0})", string.Join(",", paramNames));
            }
            else
            {
                string sqlWithCardinality = StringUtils.GetSqlWithCardinality(taskIds.Length, "@FID", 2);
                sql = string.Format(@"SELECT FID FROM T_BOS_PRINTCROSSTASKENTRY ENTRY INNER JOIN {0} T0 ON ENTRY.FACTIONID = T0.FID ", sqlWithCardinality);
                inputParams.Add(new SqlParam("@FID", KDDbType.Object, taskIds));
            }
            dycCrossTaskIds = DBUtils.ExecuteDynamicObject(Ctx, sql, null, null, CommandType.Text, ListUtils.IsEmpty(inputParams) ? null : inputParams.ToArray());
            return dycCrossTaskIds;
        }

        /// <summary>
        /// 删除打印跨站单
        /// </summary>
        /// <param name="clearDateTime"></param>
        public void ClearPrintCrossTaskByDateTime(DateTime clearDateTime)
        {
            // The cutoff is inclusive (<=), unlike the strict comparison in ClearNormalPage.
            string sql = @"SELECT FID FROM T_BOS_PRINTCROSSTASK WHERE FCREATEDATE <= @FCREATEDATE";
            var inputParams = new List<SqlParam>() { new SqlParam("@FCREATEDATE", KDDbType.DateTime, clearDateTime) };
            DynamicObjectCollection objColl = DBUtils.ExecuteDynamicObject(Ctx, sql, null, null, CommandType.Text, inputParams.ToArray());
            if (ListUtils.IsEmpty(objColl)) { return; }
            // The ids are deleted through BusinessDataService with the BOS_PrintCrossSite form's
            // object type, so the delete follows that form's definition rather than table-by-table
            // SQL.
            object[] idLst = objColl.Select(p => p["FID"]).ToArray();
            var metaSvc = new MetaDataService();
            var bosFormMetadata = metaSvc.Load(Ctx, "BOS_PrintCrossSite") as FormMetadata;
            var bizDataSvc = new BusinessDataService();
            bizDataSvc.Delete(Ctx, idLst, bosFormMetadata.BusinessInfo.GetDynamicObjectType());
        }

        /// <summary>
        /// 更新跨站跨站打印进度
        /// </summary>
        /// <param name="printCrossID"></param>
        /// <param name="itemCount"></param>
        public void UpdatePrintCrossTaskProcess(string printCrossID, int itemCount)
        {
            var inputParams = new List<SqlParam>();
            // Adds itemCount to the stored FITEMCOUNT within one statement, so progress reports
            // build on the current database value instead of overwriting it.
            string sql = @"UPDATE T_BOS_PRINTCROSSTASK SET FITEMCOUNT = FITEMCOUNT + @FITEMCOUNT WHERE FID = @FID ";
            inputParams.Add(new SqlParam("@FITEMCOUNT", KDDbType.String, itemCount));
            inputParams.Add(new SqlParam("@FID", KDDbType.String, printCrossID));
            DBUtils.Execute(Ctx, sql, inputParams);
        }

        /// <summary>
        /// 获取跨站打印任务参数
        /// </summary>
        /// <param name="printCrossID"></param>
        public PrintCrossParameter GetPrintCrossTask(string printCrossID)
        {
            // When no row matches, a default-constructed parameter comes back; PrintCrossId is
            // never filled from the row.
            var printCrossPara = new PrintCrossParameter();
            var inputParams = new List<SqlParam>();
            string sql = "SELECT * FROM T_BOS_PRINTCROSSTASK WHERE FID=@FID ";
            inputParams.Add(new SqlParam("@FID", KDDbType.String, printCrossID));
            using (IDataReader reader = DBUtils.ExecuteReader(Ctx, sql, inputParams))
            {
                // Each matching row overwrites the fields, so the last row read wins if more than
                // one matches.
                while (reader.Read())
                {
                    printCrossPara.FormId = Util.ObjectUtils.Object2String(reader["FFORMID"]);
                    printCrossPara.SchemeId = Util.ObjectUtils.Object2String(reader["FSCHEMEID"]);
                    printCrossPara.TotalItemCount = Util.ObjectUtils.Object2Int(reader["FTOTALITEMCOUT"]);
                    printCrossPara.ItemCount= Util.ObjectUtils.Object2Int(reader["FITEMCOUNT"]);
                    // The status text stored by CreatePrintCrossTask and
                    // UpdatePrintCrossTaskStatus is turned back into the enum through its integer
                    // value.
                    printCrossPara.Status = (BackgroundPrintTaskStatus)Util.ObjectUtils.Object2Int(reader["FSTATUS"]); ;
                }
            }
            return printCrossPara;
        }

        /// <summary>
        /// 获取跨站打印数据文件名，通过FTaskID
        /// </summary>
        /// <param name="taskIds"></param>
        /// <returns></returns>
        public DynamicObjectCollection GetCrossPrintDataFileByTaskIds(string[] taskIds)
        {
            // A null or empty input returns null. Otherwise ids are deduplicated and filtered in
            // the same three forms as GetPrintCrossTaskIds.
            DynamicObjectCollection dycCrossPrintDataFile = null;
            if (ListUtils.IsEmpty(taskIds))
            {
                return dycCrossPrintDataFile;
            }
            var inputParams = new List<SqlParam>();
            string sql = string.Empty;
            taskIds = taskIds.Distinct().ToArray();
            if (taskIds.Length == 1)
            {
                sql = @"SELECT FPRINTDATAFILENAME FROM T_BOS_PRINTCROSSTASKDETAIL WHERE FACTIONID= @FACTIONID";
                inputParams.Add(new SqlParam("@FACTIONID", KDDbType.String, taskIds[0]));
            }
            else if (taskIds.Length <= 50)
            {
                string[] paramNames = new string[taskIds.Length];
                for (int i = 0; i < taskIds.Length; i++)
                {
                    paramNames[i] = "@FACTIONID" + i;
                    inputParams.Add(new SqlParam(paramNames[i], KDDbType.String, taskIds[i]));
                }
                sql = string.Format(@"SELECT FPRINTDATAFILENAME FROM T_BOS_PRINTCROSSTASKDETAIL WHERE FACTIONID in ({0})", string.Join(",", paramNames));
            }
            else
            {
                string sqlWithCardinality = StringUtils.GetSqlWithCardinality(taskIds.Length, "@FID", 2);
                sql = string.Format("SELECT FPRINTDATAFILENAME FROM T_BOS_PRINTCROSSTASKDETAIL DETAIL INNER JOIN {0} T0 ON DETAIL.FACTIONID = T0.FID", sqlWithCardinality);
                inputParams.Add(new SqlParam("@FID", KDDbType.Object, taskIds));
            }
            dycCrossPrintDataFile = DBUtils.ExecuteDynamicObject(Ctx, sql, null, null, CommandType.Text, ListUtils.IsEmpty(inputParams) ? null : inputParams.ToArray());
            return dycCrossPrintDataFile;
        }

        /// <summary>
        /// 获取打印文件地址
        /// </summary>
        /// <param name="fileId"></param>
        /// <returns></returns>
        public string GetNotePrintFilesByFileId(string fileId)
        {
            // Returns an empty string when no detail row has this FDETAILID; if several rows
            // match, the last one read gives the file name.
            string fileName = string.Empty;
            var inputParams = new List<SqlParam>();
            inputParams.Add(new SqlParam("@FDETAILID", KDDbType.String, fileId));
            string sql = "SELECT FPRINTDATAFILENAME FROM  T_BOS_PRINTCROSSTASKDETAIL WHERE FDETAILID=@FDETAILID ";
            using (IDataReader reader = DBUtils.ExecuteReader(Ctx, sql, inputParams))
            {
                while (reader.Read())
                {
                    fileName = DBReaderUtils.GetString(reader, "FPRINTDATAFILENAME");
                }
            }
            return fileName;
        }
    }

}

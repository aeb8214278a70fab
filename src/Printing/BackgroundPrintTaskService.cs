/*
 * Queues background print and export jobs as rows in t_bos_printtask and runs them when the
 * scheduler calls Run. AddPrintTask inserts a row with status 0 and marks a schedule Ready.
 * DoBackgroundPrintTask reads every status-0 row and claims each one through SetPrintTaskDoing, so
 * a row is processed once. It then rebuilds a form view for the task and dispatches on the stored
 * action type to web-layer services loaded by reflection. Each claimed task ends either through
 * UpdatePrintTaskStatus with Done or through SetPrintTaskFailure with status 3 and a message.
 * Output rows go to t_bos_printtaskentry keyed by task id, per-page data goes to a page repository
 * keyed by entry id, and the Get methods read both back.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Core.ScheduleService;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.NotePrint;
using Kingdee.BOS.Core.Scheduler;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Kingdee.BOS.App.Core.Printing
{

    /// <summary>
	/// 后台打印任务服务实现
	/// </summary>
	public class BackgroundPrintTaskService : IBackgroundPrintTaskService, IScheduleService
	{
		/// <summary>
		/// 新增打印任务
		/// </summary>
		/// <param name="ctx">上下文</param>
		/// <param name="taskId">任务ID</param>
		/// <param name="taskName">任务名称</param>
		/// <param name="formId">表单ID</param>
		/// <param name="schemeId">方案ID</param>
		/// <param name="filterParamter">列表过滤器参数</param>
		/// <param name="queryParamter">列表查询条件</param>
		/// <param name="context">上下文参数</param>
		/// <param name="printParamter">打印参数</param>
		/// <param name="pageParamter">分页参数</param>
		/// <param name="actionTypeId">操作类型</param>
		/// <param name="operationTypeId">操作类型</param>
		public void AddPrintTask(Context ctx, string taskId, string taskName, string formId, string schemeId, string filterParamter, string queryParamter, string context, string printParamter, string pageParamter, int actionTypeId, int operationTypeId, string exportmode)
        {
            // The row starts at status 0, the value DoBackgroundPrintTask selects and
            // SetPrintTaskDoing claims. The creator comes from ctx.UserId and the creation date
            // from the database's now().
            string sql = @"insert into t_bos_printtask (fid, ftaskname, fformid, fschemeId, ffilterparamter,fqueryparamter, fcontext, fprintparamter, fpageparamter, factiontypeid, foperationtypeid, fstatus, fcreatorid,fcreatedate,fexportmode)
values (@fid, @ftaskname, @fformid, @fschemeId, @ffilterparamter, @fqueryparamter, @fcontext, @fprintparamter, @fpageparamter, @factiontypeid, @foperationtypeid, @fstatus, @fcreatorid, now(),@fexportmode);";

            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@fid", KDDbType.String, taskId));
            paramList.Add(new SqlParam("@ftaskname", KDDbType.AnsiString, taskName));
            paramList.Add(new SqlParam("@fformid", KDDbType.String, formId));
            paramList.Add(new SqlParam("@fschemeId", KDDbType.String, schemeId));
            paramList.Add(new SqlParam("@ffilterparamter", KDDbType.AnsiString, filterParamter));
            paramList.Add(new SqlParam("@fqueryparamter", KDDbType.AnsiString, queryParamter));
            paramList.Add(new SqlParam("@fcontext", KDDbType.AnsiString, context));
            paramList.Add(new SqlParam("@fprintparamter", KDDbType.AnsiString, printParamter));
            paramList.Add(new SqlParam("@fpageparamter", KDDbType.AnsiString, pageParamter));
            // Action and operation type ids are stored as their decimal text, e.g. 2 becomes "2".
            // That is why DoBackgroundPrintTask compares FACTIONTYPEID against the enum value's
            // ToString().
            paramList.Add(new SqlParam("@factiontypeid", KDDbType.String, actionTypeId.ToString()));
            paramList.Add(new SqlParam("@foperationtypeid", KDDbType.String, operationTypeId.ToString()));
            paramList.Add(new SqlParam("@fstatus", KDDbType.String, 0));
            paramList.Add(new SqlParam("@fcreatorid", KDDbType.Int64, ctx.UserId));
            paramList.Add(new SqlParam("@fexportmode", KDDbType.String, exportmode));

            int u = DBUtils.Execute(ctx, sql, paramList.ToArray());

            // u is the affected row count, so schedule "10008" is set to Ready only when the
            // insert actually wrote a row; otherwise the schedule is left as it is.
            if (u > 0)
            {
                //新增任务成功，立刻抛出调度，以提升执行效率
                Schedule schedule = new Schedule()
                {
                    ScheduleId = "10008",
                    Status = ScheduleStatus.Ready
                };

                ScheduleWriter scheduleWriter = new ScheduleWriter();
                scheduleWriter.UpdateStatus(ctx, schedule);
            }
		}

        /// <summary>
        /// 将准备状态的任务设置为处理中
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="taskId">任务ID</param>
        /// <returns></returns>
        public int SetPrintTaskDoing (Context ctx, string taskId)
        {
            // Works as a claim: the row changes from 0 to 1 only if it is still 0. The return
            // value is positive for the caller that made the change, and 0 when another run
            // already claimed the task, the task is in another state, or the id does not exist.
            string sql = "update t_bos_printtask set fstatus=@fstatus where fid=@fid and fstatus=@fstatus1";
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@fid", KDDbType.String, taskId));
            paramList.Add(new SqlParam("@fstatus", KDDbType.String, 1));
            paramList.Add(new SqlParam("@fstatus1", KDDbType.String, 0));

            return DBUtils.Execute(ctx, sql, paramList.ToArray());
        }

        /// <summary>
        /// 更新任务状态
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="taskId">任务ID</param>
        /// <param name="status">任务状态</param>
        public void UpdatePrintTaskStatus(Context ctx, string taskId, int status)
        {
            // Unlike SetPrintTaskDoing, this overwrites the status whatever its current value and
            // does not report whether a row matched.
            string sql = "update t_bos_printtask set fstatus=@fstatus where fid=@fid";
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@fid", KDDbType.String, taskId));
            paramList.Add(new SqlParam("@fstatus", KDDbType.String, status));

            DBUtils.Execute(ctx, sql, paramList.ToArray());
        }

        /// <summary>
        /// 新增输出数据
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="taskId">任务ID</param>
        /// <param name="printerName">打印机名称</param>
        /// <param name="printData">打印数据</param>
        public void AddPrintData(Context ctx,string taskId,string printerName,string printData)
        {
            // A fresh GUID becomes the entry id on every call, so calling twice for one task adds
            // two entry rows, each later readable by GetPrintData through its own id.
            string sql = @"insert into t_bos_printtaskentry (fid, fentryid, fprintername, fprintdata)
values (@fid, @fentryid, @fprintername, @fprintdata);";

            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@fid", KDDbType.String, taskId));
            paramList.Add(new SqlParam("@fentryid", KDDbType.String, System.Guid.NewGuid().ToString()));
            // Null, empty or whitespace-only printer names are stored as a single space, e.g. ""
            // or "   " become " "; any other name is stored unchanged.
            paramList.Add(new SqlParam("@fprintername", KDDbType.String, ObjectUtils.IsNullOrEmptyOrWhiteSpace(printerName) ? " " : printerName));
            paramList.Add(new SqlParam("@fprintdata", KDDbType.AnsiString, printData));

            DBUtils.Execute(ctx, sql, paramList.ToArray());
        }

        /// <summary>
        /// 新增输出数据
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="taskId">任务ID</param>
        /// <param name="entryId">任务分录ID</param>
        /// <param name="printerName">打印机名称</param>
        /// <param name="printData">打印数据</param>
        public void AddPrintData(Context ctx, string taskId, string entryId, string printerName, string printData) {
            // Same insert as the other overload, except that the caller supplies the entry id. The
            // id is therefore known before the insert, and the caller must keep it unique, because
            // GetPrintData returns only the first row with a given id.
            string sql = @"insert into t_bos_printtaskentry (fid, fentryid, fprintername, fprintdata)
values (@fid, @fentryid, @fprintername, @fprintdata);";

            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@fid", KDDbType.String, taskId));
            paramList.Add(new SqlParam("@fentryid", KDDbType.String, entryId));
            paramList.Add(new SqlParam("@fprintername", KDDbType.String, ObjectUtils.IsNullOrEmptyOrWhiteSpace(printerName) ? " " : printerName));
            paramList.Add(new SqlParam("@fprintdata", KDDbType.AnsiString, printData));

            DBUtils.Execute(ctx, sql, paramList.ToArray());
        }

        /// <summary>
        /// 复合页下分页新增打印数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="entryId"></param>
        /// <param name="printDataList"></param>
        public void AddPrintDataDetailPageByPage(Context ctx, string entryId, List<Tuple<int, string>> printDataList) {
            // Page data is saved through NotePagePersistentRepository under the entry id with the
            // BackgroundPrintSave type, not in t_bos_printtaskentry. GetPrintDataDetailPageByPage
            // reads it back with the same id, and the tuples are passed on as given.
            NotePagePersistentInfo info = new NotePagePersistentInfo(entryId, PagePersistentType.BackgroundPrintSave);
            info.PrintData = printDataList;
            var repo = new NotePagePersistentRepository(ctx);
            repo.SavePageData(info);
        }


        /// <summary>
        /// 获取打印任务清单
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="ids">任务ID数组</param>
        /// <returns>打印任务的动态对象集合</returns>
        public DynamicObjectCollection GetPrintTaskList(Context ctx, string[] ids)
        {
            // GetSqlWithCardinality builds a subquery over the @fid string-array parameter,
            // referred to as b, and the EXISTS keeps each task whose fid is among ids. ids must
            // not be null, since ids.Length is read first.
            string inClauses = StringUtils.GetSqlWithCardinality(ids.Length, "@fid", 2, false);
            string sql = "select * from t_bos_printtask where exists (" + inClauses + " where b.FID = t_bos_printtask.fid)";
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@fid", KDDbType.StringArray, ids));
            return DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, paramList.ToArray());
        }

        /// <summary>
        /// 获取打印输出数据
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="taskId">任务ID</param>
        /// <param name="readPrintData">是否读取打印数据，打印数据包含打印压缩后的HTML内容，可能多达上兆</param>
        /// <returns>打印数据的动态对象集合</returns>
        public DynamicObjectCollection GetPrintDataList(Context ctx, string taskId, bool readPrintData = false)
        {
            string sql = null;
            // Without readPrintData only FID, FENTRYID and FPRINTERNAME are selected. Callers that
            // need fprintdata must pass true, or the column is absent from the result.
            if(readPrintData) {
				sql = "select * from t_bos_printtaskentry a where a.fid=@fid";
			} else {
				sql = "select FID,FENTRYID,FPRINTERNAME from t_bos_printtaskentry a where a.fid=@fid";
			}

            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@fid", KDDbType.AnsiString, taskId));
            return DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, paramList.ToArray());
        }


        /// <summary>
        /// 获取打印输出数据
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="subTaskId">任务分录ID</param>
        /// <returns>打印数据的动态对象</returns>
        public DynamicObject GetPrintData(Context ctx, string subTaskId)
        {
            string sql = "select * from t_bos_printtaskentry a WHERE a.fentryid=@fentryid";

            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@fentryid", KDDbType.AnsiString, subTaskId));
            DynamicObjectCollection printData = DBUtils.ExecuteDynamicObject(ctx, sql, null, null, CommandType.Text, paramList.ToArray());

            // No matching entry gives null; if several rows share the id, only the first is
            // returned.
            if (ListUtils.IsEmpty(printData))
            {
                return null;
            }
            return printData[0];
        }

        /// <summary>
        /// 按页获取分页后的所有打印数据
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="subTaskId">任务ID</param>
        /// <param name="pageIdx">指定页</param>
        /// <param name="pageCount">总页数</param>
        /// <returns>打印数据的动态对象集合</returns>
        public DynamicObjectCollection GetPrintDataDetailPageByPage(Context ctx, string subTaskId, int pageIdx, int pageCount) {
            var repo = new NotePagePersistentRepository(ctx);
            ResultInfo<DynamicObjectCollection> result = repo.LoadPrintData(subTaskId, pageIdx, pageCount);
            // A null repository result gives null; otherwise its Result is returned as is and may
            // itself be null or empty.
            if (result != null) {
                return result.Result;
            } else {
                return null;
            }
        }

        /// <summary>
        /// 设置打印任务失败
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="taskId">任务ID</param>
        /// <param name="errorMsg">错误信息</param>
        public void SetPrintTaskFailure(Context ctx,string taskId,string errorMsg)
        {
            // Status 3 marks failure. The update is unconditional, so it also replaces a claimed
            // status of 1, which is how DoBackgroundPrintTask ends a task that broke.
            string sql = "update t_bos_printtask set fstatus=@fstatus,ferrormsg=@ferrormsg where fid=@fid";
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@fid", KDDbType.AnsiString, taskId));
            paramList.Add(new SqlParam("@fstatus", KDDbType.String, 3));
            paramList.Add(new SqlParam("@ferrormsg", KDDbType.AnsiString, errorMsg));

            DBUtils.Execute(ctx, sql, paramList.ToArray());
        }

        #region IScheduleService 接口

        /// <summary>
        /// 根据任务信息创建视图
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="task">任务信息</param>
        /// <param name="replaceCtx">是否替换ctx</param>
        public IDynamicFormView CreateView(Context ctx, DynamicObject task, bool replaceCtx)
        {
            // The builder is resolved by its assembly-qualified type name and its public
            // CreateView is called through reflection, so this assembly needs no compile-time
            // reference to the web assembly. Exceptions thrown inside arrive wrapped in a
            // TargetInvocationException, which is why callers append InnerException.Message.
            Type serviceType = TypesContainer.GetOrRegister("Kingdee.BOS.Web.Utils.WebServiceViewBuilder,Kingdee.BOS.Web");
            object service = Activator.CreateInstance(serviceType);
            MethodInfo methodInfo = service.GetType().GetMethod("CreateView");
            object target = methodInfo.Invoke(service,new object[] { ctx, task, replaceCtx });

            // If the returned object is not an IDynamicFormView, the as-cast yields null instead
            // of throwing.
            return target as IDynamicFormView;
        }

        /// <summary>
        /// 按调度要求执行任务
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="schedule">调度对象</param>
        public void Run(Context ctx, Schedule schedule)
        {
            // The user id and current organization are saved before the batch and restored in
            // finally. Whatever the per-task work changes on the shared ctx, including views built
            // with replaceCtx true, those two values are back afterwards, even when an exception
            // escapes.
            long user = ctx.UserId;
            OrganizationInfo org = ctx.CurrentOrganizationInfo;
            try
            {
                DoBackgroundPrintTask(ctx, schedule);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally {
                ctx.UserId = user;
                ctx.CurrentOrganizationInfo = org;
            }
        }

        /// <summary>
        /// 处理后台打印任务
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="schedule">调度对象</param>
        private void DoBackgroundPrintTask(Context ctx, Schedule schedule)
        {
            // Selects every task still at status 0; tasks left at 1, 3 or Done are not picked up
            // again here.
            string sql = string.Format("select * from t_bos_printtask where fstatus='{0}'", 0);

            DynamicObjectCollection tasks = DBUtils.ExecuteDynamicObject(ctx, sql);

            // With nothing to do, the schedule is set to Stop with a timestamped note and saved
            // through UpdateExecuteTime. AddPrintTask is what sets schedule "10008" back to Ready
            // once a new task is queued.
            if (tasks == null || tasks.Count <= 0)
            {
                schedule.Status = ScheduleStatus.Stop;
                schedule.Notes = string.Format("后台打印任务中没有需要计算的数据，自动停止执行计划，时间：{0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss fff"));
                ScheduleWriter service = new ScheduleWriter();
                service.UpdateExecuteTime(ctx, schedule);
                return;
            }
            foreach (DynamicObject task in tasks)
            {
                // A task loaded in this batch may already have been claimed by another run by the
                // time the loop reaches it; a zero count skips it.
                if (SetPrintTaskDoing(ctx, task["FID"].ToString()) > 0)
                {  //更改状态成功才继续，否则跳过，保证不重复处理
                    IDynamicFormView view = null;
                    try
                    {
                        // A failure to build the view fails only this task, recording the
                        // exception message plus its inner message, and the loop moves on to the
                        // next task.
                        view = CreateView(ctx, task, true);
                    }
                    catch (Exception ex)
                    {
                        string errorMsg = ex.Message;
                        if (ex.InnerException != null)
                        {
                            errorMsg = errorMsg + ";InnerException:" + ex.InnerException.Message;
                        }
                        SetPrintTaskFailure(ctx, task["FID"].ToString(), ResManager.LoadKDString("重建视图异常:", "002002030032360", SubSystemType.BOS) +  errorMsg);
                        continue;
                    }
                    // Each branch compares the stored text with the enum value converted to int
                    // and then to text, matching how AddPrintTask stored actionTypeId. A branch
                    // marks its task Done only after its service call returns without throwing.
                    if(task["FACTIONTYPEID"].ToString() == ((int)BackgroundTaskActionTypeEnum.Print).ToString())
                    {
                        try
                        {
                            // fprintparamter is deserialized as a List<PrintJob>. An unreadable
                            // value fails the task with the invalid-parameter message from
                            // GetPrintParamter.
                            List<PrintJob> printParams = GetPrintParamter(task["fprintparamter"].ToString());
                            CreatePrintData(view, printParams);
                            UpdatePrintTaskStatus(ctx, task["FID"].ToString(), (int)ScheduleTaskStatusEnum.Done);
                        }
                        catch (Exception ex1)
                        {
                            string errorMsg = ex1.Message;
                            if (ex1.InnerException != null)
                            {
                                errorMsg = errorMsg + ";InnerException:" + ex1.InnerException.Message;
                            }
                            SetPrintTaskFailure(ctx, task["FID"].ToString(), ResManager.LoadKDString("打印取数异常:", "002002030032361", SubSystemType.BOS) + errorMsg);
                            continue;
                        }
                    }
                    else if (task["FACTIONTYPEID"].ToString() == ((int)BackgroundTaskActionTypeEnum.NoteExport).ToString())
                    {
                        try
                        {
                            // For note export, the same fprintparamter column holds a
                            // PrintExportInfo instead of a print job list.
                            PrintExportInfo printParams = GetExportParamter(task["fprintparamter"].ToString());
                            CreateNoteExportData(view, printParams);
                            UpdatePrintTaskStatus(ctx, task["FID"].ToString(), (int)ScheduleTaskStatusEnum.Done);
                        }
                        catch (Exception ex1)
                        {
                            string errorMsg = ex1.Message;
                            if (ex1.InnerException != null)
                            {
                                errorMsg = errorMsg + ";InnerException:" + ex1.InnerException.Message;
                            }
                            SetPrintTaskFailure(ctx, task["FID"].ToString(), ResManager.LoadKDString("套打引出取数异常:", "002002030032362", SubSystemType.BOS) + errorMsg);
                            continue;
                        }
                    }
                    else if (task["FACTIONTYPEID"].ToString() == ((int)BackgroundTaskActionTypeEnum.ListExport).ToString())
                    {
                        try
                        {
                            // List export receives only the view and the task id; fprintparamter
                            // is not read for this type.
                            this.CreateListExportData(view, task["FID"].ToString());
                            UpdatePrintTaskStatus(ctx, task["FID"].ToString(), (int)ScheduleTaskStatusEnum.Done);
                        }
                        catch (Exception ex1)
                        {
                            string errorMsg = ex1.Message;
                            if (ex1.InnerException != null)
                            {
                                errorMsg = errorMsg + ";InnerException:" + ex1.InnerException.Message;
                            }
                            SetPrintTaskFailure(ctx, task["FID"].ToString(), ResManager.LoadKDString("列表引出取数异常:", "002002030032441", SubSystemType.BOS) + errorMsg);
                            continue;
                        }
                    }
                    else
                    {
                        // Any other action type fails the task without calling a service.
                        SetPrintTaskFailure(ctx, task["FID"].ToString(), ResManager.LoadKDString("任务类型未定义", "002002030032363", SubSystemType.BOS));
                    }
                }
            }
        }

        /// <summary>
        /// 从打印任务数据中，解析信息
        /// </summary>
        /// <param name="printParamter"></param>
        /// <returns></returns>
        private List<PrintJob> GetPrintParamter(string printParamter)
        {
            try
            {
                // Any exception from deserialization is replaced by a KDException with a fixed
                // message. The stored failure text therefore shows that message, not the parser's
                // own.
                return KDObjectConverter.DeserializeObject<List<PrintJob>>(printParamter);
            }
            catch
            {
                throw new KDException("###", ResManager.LoadKDString("打印参数无效", "002002030032256", SubSystemType.BOS));
            }
        }

        /// <summary>
        /// 创建打印数据
        /// </summary>
        /// <param name="view"></param>
        /// <param name="parameter"></param>
        private void CreatePrintData(IDynamicFormView view, List<PrintJob> parameter)
        {
            //调用NotePrintService的AddBackgroundReport方法
            Type serviceType = TypesContainer.GetOrRegister("Kingdee.BOS.Web.Printing.NotePrintService,Kingdee.BOS.Web");
            // A new NotePrintService instance is created for each task, and AddBackgroundReport
            // receives the view, the job list and the literal "print".
            object service = Activator.CreateInstance(serviceType);
            MethodInfo mi = service.GetType().GetMethod("AddBackgroundReport");
            mi.Invoke(service, new object[] { view, parameter, "print" });
        }

        private PrintExportInfo GetExportParamter(string printParamter)
        {
            try
            {
                // Like GetPrintParamter, any deserialization error becomes a KDException with a
                // fixed message.
                return KDObjectConverter.DeserializeObject<PrintExportInfo>(printParamter);
            }
            catch
            {
                throw new KDException("###", ResManager.LoadKDString("引出参数无效", "002002030032357", SubSystemType.BOS));
            }
        }

        private void CreateNoteExportData(IDynamicFormView view, PrintExportInfo parameter)
        {
            //调用NotePrintService的AddBackgroundExport方法
            Type serviceType = TypesContainer.GetOrRegister("Kingdee.BOS.Web.Printing.NotePrintService,Kingdee.BOS.Web");
            object service = Activator.CreateInstance(serviceType);
            // Same reflective pattern as CreatePrintData, calling AddBackgroundExport with the
            // view and the export info only.
            MethodInfo mi = service.GetType().GetMethod("AddBackgroundExport");
            mi.Invoke(service, new object[] { view, parameter });
        }

        private void CreateListExportData(IDynamicFormView view, string taskId)
        {
            // Reflective call into ExportService's CreateBackgroundListExportData with the view
            // and the task id. Its exceptions surface wrapped in TargetInvocationException, as in
            // CreateView.
            Type serviceType = TypesContainer.GetOrRegister("Kingdee.BOS.Web.Printing.ExportService,Kingdee.BOS.Web");
            object service = Activator.CreateInstance(serviceType);
            MethodInfo mi = service.GetType().GetMethod("CreateBackgroundListExportData");
            mi.Invoke(service, new object[] { view, taskId });
        }
        #endregion
    }
}

/*
 * Runs the periodic clean-up of old warn data, guarded by a rule setting and a task lock record,
 * both kept as JSON through the user parameter service. Start loads the setting and stops if it is
 * null or disabled, or if the current time is outside the run window. Otherwise it takes the lock,
 * runs a clear service plug-in loaded by reflection with the configured month count, advances and
 * saves the next run time, and finally unlocks. Errors raised after the window checks are logged,
 * not rethrown.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Contracts;

namespace Kingdee.BOS.App.Core.Warn.Task
{
    /// <summary>
    /// 预警历史数据清理任务
    /// </summary>
    public class WarnHistoryDataClearTask
    {
        public Context Context { get;  set; }

        public WarnHistoryDataClearTask(Context ctx)
        {
            this.Context = ctx;
        }

        public void Start(object[] args)
        {
            var warnClearRuleSetting = GetWarnClearRuleSetting();//获取预警清理设置
            if (!IsEnabled(warnClearRuleSetting))// 检查预警清理配置是否可用
            {
                Logger.Info("BUSWARN", "the warn clear rule is unenabled.");
                return;
            }

            if (!IsVaildTime(warnClearRuleSetting)) //检查是否到了可用时间了
            {
                DateTime warnClearDateTime = warnClearRuleSetting.GetClearDateTime();
                // Once the clear time is more than a day past, the next time is recomputed and
                // saved so the schedule moves forward; either way this run is skipped.
                if (warnClearDateTime.AddDays(1) < DateTime.Now)
                {
                    Logger.Info("BUSWARN", string.Format("WarnClearRuleSetting is not valid time. clearTime:{0}, next time:{1}", warnClearRuleSetting.ClearTime, warnClearRuleSetting.NextTime));
                    warnClearRuleSetting.ComputeNextTime();
                    SaveWarnClearRuleSetting(warnClearRuleSetting);
                }

                //预警事件未到执行时间，跳过
                Logger.Info("BUSWARN", string.Format("WarnHistoryDataClearTask is not valid time. clearTime:{0}, next time:{1}", warnClearRuleSetting.ClearTime, warnClearRuleSetting.NextTime));
                return;
            }
            // The finally block releases the lock only when this run took it.
            bool isLocked = false;
            try
            {
                //try lock
                if (!this.TryLockTask())// if locked
                {
                    Logger.Info("BUSWARN", "WarnHistoryDataClearTask can not try lock the warn clear taks");

                    return; //跳过
                }
                // Set only after TryLockTask succeeds, so a run that failed to lock never resets
                // the lock record in finally.
                isLocked = true;

                Logger.Info("BUSWARN", "WarnHistoryDataClearTask Start.");
                //使用预警数据清理执行清理任务
                var warnHistoryDataClearTask = this.CreateClearServiceItemPlugIn();
                if (warnHistoryDataClearTask != null)
                {
                    //设置清理条件
                    var clearCondition = new JSONObject();
                    // The setting's LastMonth is passed to the plug-in as the FClearMonth
                    // condition.
                    clearCondition["FClearMonth"] = warnClearRuleSetting.LastMonth;

                    warnHistoryDataClearTask.SetClearItemInfo(new Kingdee.BOS.Core.CloudHealthCenter.ClearService.ClearItemInfo() {ItemId=100001,Condition=clearCondition,Name=""});
                  
                    // The clear context sets an end time three hours from now, with empty task and
                    // thread ids.
                    warnHistoryDataClearTask.Run(new Kingdee.BOS.Core.CloudHealthCenter.ClearService.ClearContext() {Context=this.Context,TaskId=string.Empty,TaskThreadId=string.Empty,ExecuteEndTime=DateTime.Now.AddHours(3) } );
                }
                else
                {
                    Logger.Info("BUSWARN", "can not create warn data clear servcie item plugin.");
                }

                //更新下次执行时间
                warnClearRuleSetting.ComputeNextTime();
                // The next time is advanced and saved even when the plug-in could not be created;
                // an exception from the plug-in skips this step and goes to the catch.
                this.SaveWarnClearRuleSetting(warnClearRuleSetting);
                Logger.Info("BUSWARN", "WarnHistoryDataClearTask End.");

            }
            catch (Exception ex)
            {
                Logger.Error("BUSWARN", string.Format("warn histroy data clear taks is error.msg:{0},stack:{1}", ex.Message, ex.ToString()), ex);
            }
            finally
            {
                if (isLocked)
                {
                    this.TryUnLock();
                }
            }
        }

        /// <summary>
        /// 是否在可执行的时间，执行时间后两小时内可执行
        /// </summary>
        /// <returns></returns>
        private bool IsVaildTime(WarnClearRuleSetting warnClearRuleSetting)
        {
            // Valid when the clear time is today and now lies strictly between one minute before
            // it and two hours after it, e.g. a clear time of 02:00 allows runs after 01:59 and
            // before 04:00.
            var warnClearDateTime = warnClearRuleSetting.GetClearDateTime();
            if (warnClearDateTime.Date == DateTime.Now.Date && warnClearDateTime.AddMinutes(-1) < DateTime.Now && warnClearDateTime.AddHours(2) > DateTime.Now)
            {
                return true;
            }
            if (KDConfiguration.Current != null)
            {
                //容器参数，如果设置为test value的话，表示测试模式，可执行
                var mode = KDConfiguration.Current.GetAppSettingItemValue("_warnClearTaskModel");
                // Exact, case-sensitive match; in test mode the window is ignored and each call
                // passes this check.
                if (mode == "test")
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsEnabled(WarnClearRuleSetting warnClearRuleSetting)
        {
            // A null setting counts as disabled.
            if (warnClearRuleSetting == null)
                return false;
            return warnClearRuleSetting.IsEnabled;
        }

        /// <summary>
        /// 锁定用户参数，防止超发
        /// </summary>
        /// <returns></returns>
        private bool TryLockTask()
        {
            // Write-then-reread lock: mark the record with a new task id, save it, reload it and
            // succeed only if the reloaded record passes CheckVaildLockTask for that id, so a
            // competing run that saved in between makes this check fail.
            WarnClearRuleTaskInfo warnClearRuleTaskInfo = this.GetWarnClearRuleTaskInfo();
            // A record that is not ready returns false before anything is written.
            if (!warnClearRuleTaskInfo.TaskIsReady())
            {
                return false;
            }
            var taskId = warnClearRuleTaskInfo.CreatNewTask();
            warnClearRuleTaskInfo.SetLock(taskId);//锁住任务
            this.SaveWarnClearRuleTaskInfo(warnClearRuleTaskInfo);

            warnClearRuleTaskInfo = this.GetWarnClearRuleTaskInfo();
            if (!warnClearRuleTaskInfo.CheckVaildLockTask(taskId))
            {
                WriteDebug("lock clear warn data task is failed.current task id:{0},lockedstate:{1},lockedtask:{2}", taskId, warnClearRuleTaskInfo.TaskState, warnClearRuleTaskInfo.TaskId);
                return false;
            }
            return true;
        }

        private bool TryUnLock()
        {
            // Reloads the current record and writes it back unlocked, whatever task id it holds.
            WarnClearRuleTaskInfo warnClearRuleTaskInfo = this.GetWarnClearRuleTaskInfo();
            warnClearRuleTaskInfo.SetUnLock();
            this.SaveWarnClearRuleTaskInfo(warnClearRuleTaskInfo);

            return true;
        }

        private WarnClearRuleSetting GetWarnClearRuleSetting()
        {
            IUserParameterService userParameterService = ServiceFactory.GetUserParameterService(this.Context);
            // Reads the record that SaveWarnClearRuleSetting writes, using the same key, id
            // argument -1 and empty string.
            string jsonStr = userParameterService.Load(this.Context, "WarnClearRuleSettingKey", -1, "");
            WarnClearRuleSetting warnClearRuleSetting = WarnClearRuleSetting.Deserialize(jsonStr);
            return warnClearRuleSetting;
        }

        private void SaveWarnClearRuleSetting(WarnClearRuleSetting warnClearRuleSetting)
        {
            IUserParameterService userParameterService = ServiceFactory.GetUserParameterService(this.Context);
            userParameterService.Save(this.Context, "WarnClearRuleSettingKey", -1, warnClearRuleSetting.ToJsonString(), "",true);
        }

        private WarnClearRuleTaskInfo GetWarnClearRuleTaskInfo()
        {
            IUserParameterService userParameterService = ServiceFactory.GetUserParameterService(this.Context);
            string jsonStr = userParameterService.Load(this.Context, "WarnClearRuleTaskKey", -1, "");
            WarnClearRuleTaskInfo warnClearRuleTaskInfo = WarnClearRuleTaskInfo.Deserialize(jsonStr);
            return warnClearRuleTaskInfo;
        }

        private void SaveWarnClearRuleTaskInfo(WarnClearRuleTaskInfo warnClearRuleTaskInfo)
        {
            IUserParameterService userParameterService = ServiceFactory.GetUserParameterService(this.Context);
            userParameterService.Save(this.Context, "WarnClearRuleTaskKey", -1, warnClearRuleTaskInfo.ToJsonString(), "", true);
        }

        /// <summary>
        /// Logs only when app setting "_warnclearTasklog" is exactly "on"; string.Format is applied
        /// only when args are given, so a message without args is logged as written even if it
        /// contains braces.
        /// </summary>
        internal static void WriteDebug(string msgFormat, params object[] args)
        {
            bool isOpenLog = false;

            var isLog = KDConfiguration.Current.GetAppSettingItemValue("_warnclearTasklog");
            if (isLog == "on")
            {
                isOpenLog = true;
            }
            if (isOpenLog)
            {
                string msg = msgFormat;
                if (args != null && args.Length > 0)
                {
                    msg = string.Format(msgFormat, args);
                }

                Logger.Debug("BUSWARN", msg);
            }
        }

        private Kingdee.BOS.Core.CloudHealthCenter.ClearService.IClearServiceItemPlugIn CreateClearServiceItemPlugIn()
        {
            try
            {
                // Assembly-qualified type name; if Type.GetType cannot find the type it returns
                // null, the next line throws, and the catch makes the method return null.
                var clearServiceItemPlugInAssemblyName = "Kingdee.BOS.App.CloudHealthService.ClearService.PlugIn.WarnDataClearServiceItemPlugIn,Kingdee.BOS.App.CloudHealthService";

                Type type = Type.GetType(clearServiceItemPlugInAssemblyName);
                object instance= type.Assembly.CreateInstance(type.FullName);
                if (instance != null)
                {
                    // The instance is returned only when it has an IsRecordTaskRuninfo property;
                    // otherwise the method returns null, and the as cast also yields null if the
                    // type lacks the plug-in interface.
                    System.Reflection.PropertyInfo pInfo = type.GetProperty("IsRecordTaskRuninfo");
                    if (pInfo != null)
                    {
                        //安全起见，不记录任务执行结果信息，避免本身产生过多的预警任务执行日志
                        pInfo.SetValue(instance,false,null);
                        return instance as Kingdee.BOS.Core.CloudHealthCenter.ClearService.IClearServiceItemPlugIn;
                    }

                }
            }
            catch(Exception ex)
            {
                WriteDebug("create clear service item plugin is error in  warn history data clear task.:msg:{0}", ex.Message);
            }
            return null;
        }

    }
}

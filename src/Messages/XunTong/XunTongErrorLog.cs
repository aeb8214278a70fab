/*
 * Runs as a scheduled job that resends failed messages and prunes old message logs, driven by two
 * platform settings. Run first loads those settings into instance fields, and the other methods
 * read them, so Run must come first. If both sending switches are off, Run marks the schedule as
 * not running and stops. Each resend pass guards itself with a per-type user parameter that holds
 * a serialized RepeatSendMsgConfig. A pass skips while that flag is set and dated today or later;
 * otherwise it raises the flag, resends every logged message, then lowers it.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.YunZhiJia.LogServices;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Msg;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.Messages.XunTong
{
    public class XunTongErrorLog : IScheduleService
    {
        /// <summary>
        /// Static, so one lock covers every instance of the job in the process; RepeateSendMsg
        /// takes it for both resend kinds.
        /// </summary>
        public static object lockObject = new object();
        /// <summary>
        /// Separate static lock used only by CheckMsgInfo, so that pass never waits on the resend
        /// lock.
        /// </summary>
        public static object lockObject1 = new object();
        /// <summary>
        /// These three flags start false and are filled by Run, so calling the public methods
        /// without Run does nothing.
        /// </summary>
        bool isResendYunZhiJiaMsg = false; // 是否发送云之家消息
        bool isSendLightAppMsg = false; // 是否发送审批、协作消息
        bool isResendLightAppMsg = false; // 是否补发审批、协作消息
        public void Run(Context ctx, Kingdee.BOS.Core.Schedule schedule)
        {
            isResendYunZhiJiaMsg = GetResendYunZhiJiaMsgEnable(ctx);
            SetThirdPlatformMsgEnable(ctx);
            // The light-app resend switch alone never triggers work, because that resend also
            // requires isSendLightAppMsg.
            if (!isResendYunZhiJiaMsg && !isSendLightAppMsg)
            {
                ServiceFactory.GetScheduleBusinessService(ctx).UpdateScheduleStatus(ctx, "5960ab56a84b83", Kingdee.BOS.Core.ScheduleStatus.UnRunning);
                return;
            }
            // Resending happens before cleanup, so messages still waiting are retried before old
            // log rows are deleted.
            RepeateSendMsg(ctx);
            if (isResendYunZhiJiaMsg)
            {
                ClearXuntongMsg(ctx);
                CheckMsgInfo(ctx);
            }
            if (isSendLightAppMsg)
            {
                new ThirdPlatformMsgLogClearService().ClearMessage(ctx);
            }
        }

        /// <summary>
        /// 获取是否重发云之家消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private bool GetResendYunZhiJiaMsgEnable(Context ctx)
        {
            var yunZhiJiaInfo = ServiceFactory.GetYunZhiJiaService(ctx).GetYunZhiJiaInfo(ctx);
            // A missing or empty info object counts the same as sending being disabled.
            if (ObjectUtils.IsNullOrEmpty(yunZhiJiaInfo) || !yunZhiJiaInfo.IsSendMsg)
            {
                return false;
            }
            return true;
        }

        private void SetThirdPlatformMsgEnable(Context ctx)
        {
            var mobileStandardsIntegrationConfig = ServiceFactory.GetService<IThirdPartySystemService>(ctx).GetMobileStandardsIntegrationConfig(ctx);
            isSendLightAppMsg = mobileStandardsIntegrationConfig.SendLightAppMsg;
            isResendLightAppMsg = mobileStandardsIntegrationConfig.ResendLightAppMsg;
        }

        public void RepeateSendMsg(Context ctx)
        {
            bool bb = false;
            try
            {
                // The ref overload sets bb only once the lock is actually held, so the finally
                // block exits only a lock this call owns.
                System.Threading.Monitor.Enter(lockObject, ref bb);//为了防止云之家重复发送
                if (isResendYunZhiJiaMsg)
                {
                    RepeateXuntongSendMsg(ctx);
                }
                if (isSendLightAppMsg && isResendLightAppMsg)
                {
                    new ThirdPlatformMsgResendService().ResendMessage(ctx);
                }
            }
            finally
            {
                if (bb)
                {// 释放锁
                    System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public void RepeateXuntongSendMsg(Context ctx)
        {
            string type = "StaringCheckMSG";
            bool isFlagTaken = false;
            try
            {
                //检查是否重发消息

                string isStarting = new UserParameterService().Load(ctx, type, -1, "UserParameter");
                // Stripping the Root wrapper leaves only the serialized config text for
                // deserialization.
                isStarting = (isStarting.Replace("<Root>", "").Replace("</Root>", "").Replace("<Root/>", "").Replace("<Root />", "")).Trim();

                var info = KDObjectConverter.DeserializeObject<RepeatSendMsgConfig>(isStarting);
                //正在执行版,进行中，不做处理
                bool isRunning = isStarting != null && info != null && info.isStarting && info.dt.Date.CompareTo(DateTime.Now.Date) >= 0;
                if (!isRunning)
                {
                    // The flag is raised before any work so that other runs reading the same
                    // parameter skip this pass.
                    SaveConfig(ctx, type, true);
                    isFlagTaken = true;
                    //检查错误日志

                    List<ErrorLogMessage> errorList = new List<ErrorLogMessage>();
                    errorList = new XunTongErrorLogService(ctx).GetErrorLogList(ctx);

                    List<XTLogMessageInfo> wfList = WFExceptionHelper.GetWfExceptionList(ctx);
                    errorList.AddRange(wfList);
                    // Merges workflow exceptions with the error log and keeps the first entry per
                    // id, so an error-log entry wins over a workflow entry with the same id.
                    errorList = errorList.DistinctBy(a => a.id).ToList();

                    if (errorList.Count > 0)
                    {
                        foreach (var errorObject in errorList)
                        {
                            // Each message has its own try block, so one failed resend is logged
                            // with its summary and the loop continues.
                            try
                            {
                                new XunTongErrorLogService(ctx).XuntongRepeatSendMessage(ctx, errorObject);
                            }
                            catch (Exception e)
                            {
                                Logger.Error("XunTongErrorLog ", string.Format("error:{0}  msg:{1}", e.Message, errorObject.msgSummary), e);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in loading or saving the parameter is logged and swallowed, so Run's
                // later steps still execute.
                Logger.Error("XunTongErrorLog ", "error：" + ex.Message, ex);
            }
            // Runs after the try/catch, so the flag this run raised is cleared even when loading
            // or resending fails. A run that found another run's flag leaves that flag standing.
            if (isFlagTaken)
            {
                SaveConfig(ctx, type, false);
            }
        }
        /// <summary>
        /// 检查消息中心还发送失败的消息
        /// </summary>
        /// <param name="ctx"></param>
        public void CheckMsgInfo(Context ctx)
        {
            lock (lockObject1)
            {
                string type = "CheckMsgInfo";
                bool isFlagTaken = false;
                try
                {
                    //检查是否重发消息

                    string isStarting = new UserParameterService().Load(ctx, type, -1, "UserParameter");
                    isStarting = (isStarting.Replace("<Root>", "").Replace("</Root>", "").Replace("<Root/>", "").Replace("<Root />", "")).Trim();

                    var info = KDObjectConverter.DeserializeObject<RepeatSendMsgConfig>(isStarting);
                    //正在执行版,进行中，不做处理
                    bool isRunning = isStarting != null && info != null && info.isStarting && info.dt.Date.CompareTo(DateTime.Now.Date) >= 0;
                    if (!isRunning)
                    {
                        SaveConfig(ctx, type, true);
                        isFlagTaken = true;
                        List<ErrorLogMessage> errorList = new List<ErrorLogMessage>();
                        // Unlike RepeateXuntongSendMsg, this pass reads only the message log
                        // service, with no workflow list and no de-duplication.
                        errorList = new XunTongLogService(ctx).GetLogList(ctx);
                        if (errorList.Count > 0)
                        {
                            foreach (var errorObject in errorList)
                            {
                                try
                                {
                                    new XunTongLogService(ctx).XuntongRepeatSendMessage(ctx, errorObject);

                                }
                                catch (Exception e)
                                {
                                    Logger.Error("XunTongErrorLog ", string.Format("error:{0}  msg:{1}", e.Message, errorObject.msgSummary), e);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("XunTongErrorLog ", "error：" + ex.Message, ex);
                }
                // Only the run that raised the flag clears it; one that found another run's flag
                // leaves it standing.
                if (isFlagTaken)
                {
                    SaveConfig(ctx, type, false);
                }
            }
        }

        public void ClearXuntongMsg(Context ctx)
        {
            try
            {
                // This is the number of days log rows are kept.
                int YunZhiJiaMsgRetainLength = KDConfiguration.Current.YunZhiJiaMsgRetainLength;//数据库存放有效期限

                int timenow = DateTime.Now.Hour;
                // The delete runs only during the configured hour of the day. For example, with
                // hour 2 and retention 30, a run at 02:15 deletes log rows dated more than 30 days
                // before that moment.
                if (timenow == KDConfiguration.Current.YunZhiJiaMsgClearTime)
                {//当前时间与配置时间相同
                 //可能出现重复清除的情况
                    string sql = string.Format(@"delete from  T_BAS_YUNZHIJIALOGRECEIVER where FID in (select fid from T_BAS_YUNZHIJIALOG where  FDATETIME<to_date('{0}' , 'yyyy-mm-dd hh24:mi:ss') ) ", DateTime.Now.AddDays(-YunZhiJiaMsgRetainLength));
                    DBUtils.Execute(ctx, sql);
                    sql = string.Format(@"delete from T_BAS_YUNZHIJIALOG where  FDATETIME<to_date('{0}' , 'yyyy-mm-dd hh24:mi:ss')", DateTime.Now.AddDays(-YunZhiJiaMsgRetainLength));
                    DBUtils.Execute(ctx, sql);
                    // Removes error-log entity rows whose parent row no longer exists; the left
                    // join yields a null M.FID for them.
                    sql = "delete from T_BAS_YUNZHIJIAERRORLOGENTITY where FID in( select D.FID from T_BAS_YUNZHIJIAERRORLOGENTITY D left join  T_BAS_YUNZHIJIAERRORLOG M on M.FID = D.FID where M.FID is null)";
                    DBUtils.Execute(ctx, sql);
                }

            }
            catch (Exception ex)
            {
                Logger.Error("XunTongErrorLog ClearXuntongMsg ", "error：" + ex.Message, ex);
            }

        }

        /// <summary>
        /// Stamps the current time whether raising or lowering the flag, and saves it under user id
        /// -1 for the given type.
        /// </summary>
        public void SaveConfig(Context ctx, string type, bool isStarting)
        {
            RepeatSendMsgConfig repeat = new RepeatSendMsgConfig();
            repeat.isStarting = isStarting;
            repeat.dt = DateTime.Now;
            string msg = KDObjectConverter.SerializeObject(repeat);
            new UserParameterService().Save(ctx, type, -1, msg, "UserParameter", true);
        }
    }

   
    /// <summary>
    /// Persisted run flag. dt lets a raised flag expire once the date has passed.
    /// </summary>
    public class RepeatSendMsgConfig
    {
        public bool isStarting { get; set; }

        public DateTime dt { get; set; }
    }
}

/*
 * Runs the handler of a queued async message on a background task and polls a completion flag
 * every 100 ms until the task ends or the configured wait time passes. It returns true in both
 * cases, so callers cannot tell a finished handler from one still running. When the handler
 * throws, or the task fails before reaching the handler, the message is serialized into an
 * exception-store record. In the same transaction, that record's id is written into the mapping
 * status. A lock shared by both failure paths stops a successful save from happening twice.
 */
using System;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Log;
using Kingdee.BOS.App.Core.ScheduleService;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Schedules;
using System.Transactions;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Messages;
using Kingdee.BOS.Contracts.Workflow;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;

namespace Kingdee.BOS.App.Core.Messages
{
    /// <summary>
    /// 统一消息队列服务
    /// </summary>
    public class MQMessageService : IMQMessageService
    {
        /// <summary>
        /// 执行消息队列处理程序
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool ExcuteMessageService(Context ctx, AsyncMessage msg)
        {
            //任务完成标志
            bool taskCompleted = false;
            //任务开始时间
            DateTime startTime = DateTime.Now;
            // Holds the saved exception record. The inner catch and the continuation both read and
            // write it, which lets the second caller skip the save.
            DynamicObject exceptionMqMsg = null;
            var lockObj = new object();
            // The lock makes the null check and the save one step. If a save fails,
            // SaveExceptionMqMsg returns null, so a later call tries again.
            System.Action saveExceptionMsg = new System.Action(() =>
            {
                lock (lockObj)
                {
                    if (exceptionMqMsg != null)
                    {
                        return;
                    }
                    exceptionMqMsg = this.SaveExceptionMqMsg(ctx, msg);
                }
            });
            
            Task task = new Task(()=>
            {
                // The service is created inside the task. If the type cannot be resolved, this
                // throws outside the inner try, faults the task and is handled by the continuation
                // instead.
                IAsyncService service = TypesContainer.CreateInstance<IAsyncService>(msg.ServiceType);
                // The culture comes from the message's own context, with LCID 2052 used when it
                // has no locale. It is set on the worker thread so the handler formats and
                // localizes for that user.
                var culture = CultureInfoUtils.GetCulture(msg.Context.UserLocale != null ? msg.Context.UserLocale.LCID : 2052);
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
                try
                {
                    service.Excute(msg.Context, msg.DataInfo);
                }
                catch (Exception ex)
                {
                    saveExceptionMsg();
                    Logger.Error("ExcuteMessageService", "执行消息队列处理程序失败。", ex);
                }
                finally
                {
                    // Set whether or not the handler threw, which lets the polling loop stop
                    // early.
                    taskCompleted = true;
                }
            });
            task.Start();
            // Runs only when the task faults or is cancelled, which means an exception escaped the
            // inner try. It ends the wait, saves the message and logs each inner exception,
            // unwrapping one level.
            task.ContinueWith((task1) =>
            {
                taskCompleted = true;
                saveExceptionMsg();
                if (task1.Exception != null && task1.Exception.InnerExceptions != null)
                {
                    foreach (var ex in task1.Exception.InnerExceptions)
                    {
                        Logger.Error("ExcuteMessageService", "执行消息队列处理程序失败", ex.InnerException ?? ex);
                    }
                }
            }, TaskContinuationOptions.NotOnRanToCompletion);
            while (true)
            {
                if (taskCompleted == true)
                {
                    break;
                }
                // If MQExecuteWaitTime is 30 and the handler takes 45 s, this returns after about
                // 30 s. The task keeps running, and any later exception save happens in the
                // background.
                if ((DateTime.Now - startTime).TotalSeconds > KDConfiguration.Current.MQExecuteWaitTime)
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// Builds a BOS_ExceptionMqStore record holding the user, system time, message type and
        /// serialized message. It saves the record and links its new Id through IMapStatusMqService
        /// in one transaction, so both changes commit or neither does. It logs and returns null on
        /// any failure.
        /// </summary>
        private DynamicObject SaveExceptionMqMsg(Context ctx, AsyncMessage msg)
        {
            try
            {
                var metaDataService = new MetaDataService();
                var formMetaData = (FormMetadata)metaDataService.Load(ctx, "BOS_ExceptionMqStore", true);
                var dyObj = new DynamicObject(formMetaData.BusinessInfo.GetDynamicObjectType());
                dyObj["SendUserId_Id"] = ctx.UserId;
                dyObj["CreateDate"] = new TimeService().GetSystemDateTime(ctx);
                // The message-type enum value is cast to char and stored as a one-character
                // string.
                dyObj["MqType"] = ((char)msg.MqMsgType).ToString();
                dyObj["MsgData"] = SerializatonUtil.Serialize(msg);
                // Long service type names are cut to 100 characters. A 130-character name is
                // stored as its first 100.
                if (msg.ServiceType.Length > 100)
                {
                    dyObj["ServiceType"] = msg.ServiceType.Substring(0, 100);
                }
                else
                {
                    dyObj["ServiceType"] = msg.ServiceType;
                }
                using (var tran = new KDTransactionScope(TransactionScopeOption.Required))
                {
                    var saveService = new SaveService();
                    saveService.Save(ctx, new DynamicObject[] { dyObj });
                    var mqService = ServiceHelper.GetService<IMapStatusMqService>();
                    // The Id is read after Save, which fills it in for the new record.
                    mqService.UpdateMapStateMqExceptionMsgId(ctx, msg, (int)dyObj["Id"]);
                    tran.Complete();
                }
                return dyObj;
            }
            catch (Exception ex)
            {
                Logger.Error("SaveExceptionMqMsg", "保存异常消息失败。", ex);
                return null;
            }
        }
    }
}

/*
 * Routes every unified-process request through one private pipeline: each public method wraps its
 * data in a matching process object and passes it to Handle with a message type tag. Handle runs
 * the process and turns an exception from Execute into a failed result with status OtherException.
 * It then builds a log message by handing a summary of the result back to the same process object
 * through AssembleMsg. Unless logging is switched off, WriteLog records a normal entry and, for
 * failures or messages with a non-zero id, an error entry. No state is kept between calls.
 */
using System;
using Kingdee.BOS.App.Core.YunZhiJia.UnifiedProcess;
using Kingdee.BOS.Contracts.YunzhijiaAccess;
using Kingdee.BOS.Msg.UnifiedProcessModel;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.YunZhiJia
{
    /// <summary>
    /// 云之家统一执行服务
    /// </summary>
    public class YZJUnifiedProcessService : IYZJUnifiedProcessService
    {
        /// <summary>
        /// 初始化摸板数据分组
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctx"></param>
        /// <param name="initData">初始化模板数据</param>
        /// <returns></returns>
        public UnifiedProcessResult<T> InitModelData<T>(Context ctx, InitData initData)
        {
            // The explicit type arguments make the compiler require that the process accepts
            // InitData and yields T. ModelDataInit is the only tag that WriteLog keeps out of the
            // error log, so a failed template initialisation gets only the normal entry.
            var p = new UPInitModelProcess<T>(initData);
            return Handle<InitData, T>(ctx, p, Msg.XTMsgType.ModelDataInit);
        }

        /// <summary>
        /// 发送到任务消息
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctx"></param>
        /// <param name="toDoData">代办数据</param>
        /// <returns></returns>
        public UnifiedProcessResult<T> SendToDoMsg<T>(Context ctx, ToDoData toDoData)
        {           
            var p = new UPToDoMsgSendProcess<T>(toDoData);

            // The result from Handle is returned unchanged. If Execute throws, the caller receives
            // a failed result carrying status OtherException instead of the exception.
            return Handle<ToDoData, T>(ctx, p, Msg.XTMsgType.ToDoMsgSend);
        }

        /// <summary>
        /// 发送抄送消息
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctx"></param>
        /// <param name="copyData">抄送数据</param>
        /// <returns></returns>
        public UnifiedProcessResult<T> CopyMsg<T>(Context ctx, CopyData copyData)
        {
            var p = new UPCopyDataSendProcess<T>(copyData);

            return Handle<CopyData, T>(ctx, p, Msg.XTMsgType.CopyDataSend);

        }

        /// <summary>
        /// 代办消息改为已删除
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctx"></param>
        /// <param name="delToDoData">代办执行数据</param>
        /// <returns></returns>
        public UnifiedProcessResult<T> DelTodoMsg<T>(Context ctx, ChangeToDoDataStatusData delToDoData)
        {
            // Takes the same ChangeToDoDataStatusData input as ChangeTodoStatusToHandled. Only the
            // process class and the tag differ, and those two decide what the call does and how it
            // is logged.
            var p = new UPChangeToDoToDeletedProcess<T>(delToDoData);

            return Handle<ChangeToDoDataStatusData, T>(ctx, p, Msg.XTMsgType.ChangeTodoStatusToDeleted);
        }

        /// <summary>
        /// 待办消息改为已处理
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctx"></param>
        /// <param name="changeToDoToHandledData">后续处理数据</param>
        /// <returns></returns>
        public UnifiedProcessResult<T> ChangeTodoStatusToHandled<T>(Context ctx, ChangeToDoDataStatusData changeToDoToHandledData)
        {
            var p = new UPChangeToDoToHandledProcess<T>(changeToDoToHandledData);

            return Handle<ChangeToDoDataStatusData, T>(ctx, p, Msg.XTMsgType.ChangeTodoStatusToHandled);
        }

        /// <summary>
        /// 将抄送数据改为已阅
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctx"></param>
        /// <param name="copyData"></param>
        /// <returns></returns>
        public UnifiedProcessResult<T> ChangeCopyDataToReaded<T>(Context ctx, ChangeCopyDataStatusData copyData)
        {
            var p = new UPChangeCopyDataToReadedProcess<T>(copyData);

            return Handle<ChangeCopyDataStatusData, T>(ctx, p, Msg.XTMsgType.ChangeCopyDataToReaded);
        }

        /// <summary>
        /// 修改发起项改为已删除
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctx"></param>
        /// <param name="processData"></param>
        /// <returns></returns>
        public UnifiedProcessResult<T> ChangeProssToDeleted<T>(Context ctx, ChangeProcessDataStatusData processData)
        {
            // The three process-status methods that follow all take ChangeProcessDataStatusData.
            // Keep each process class paired with its own tag, because the tag is what the log
            // records as the message type.
            var p = new UPChangeProcessDeletedProcess<T>(processData);

            return Handle<ChangeProcessDataStatusData, T>(ctx, p, Msg.XTMsgType.ChangeProcessToDeleted);
        }

        /// <summary>
        /// 修改发起项改为已完成
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctx"></param>
        /// <param name="processData"></param>
        /// <returns></returns>
        public UnifiedProcessResult<T> ChangeProssToCompleted<T>(Context ctx, ChangeProcessDataStatusData processData)
        {
            var p = new UPChangeProcessToCompletedProcess<T>(processData);

            return Handle<ChangeProcessDataStatusData, T>(ctx, p, Msg.XTMsgType.ChangeProcessToCompleted);
        }

        /// <summary>
        /// 发起项置回草稿状态
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctx"></param>
        /// <param name="processData"></param>
        /// <returns></returns>
        public UnifiedProcessResult<T> ChangeProcessToReset<T>(Context ctx, ChangeProcessDataStatusData processData)
        {
            var p = new UPChangeProcessToResetProcess<T>(processData);

            return Handle<ChangeProcessDataStatusData, T>(ctx, p, Msg.XTMsgType.ChangeProcessToReseting);
        }

        /// <summary>
        /// 注册回调
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctx"></param>
        /// <param name="registData"></param>
        /// <returns></returns>
        public UnifiedProcessResult<T> RegistCallBack<T>(Context ctx, RegisterCallBackData registData)
        {
            var p = new UPRegisterCallBackProcess<T>(registData);

            return Handle<RegisterCallBackData, T>(ctx, p, Msg.XTMsgType.RegistCallback);
        }

        /// <summary>
        /// 保存草稿箱
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctx"></param>
        /// <param name="draftData"></param>
        /// <returns></returns>
        public UnifiedProcessResult<T> SaveDraft<T>(Context ctx, DraftSaveData draftData)
        {
            var p = new UPDraftSaveProcess<T>(draftData);

            return Handle<DraftSaveData, T>(ctx, p, Msg.XTMsgType.SaveDraft);
        }

        /// <summary>
        /// 待办消息按单据ID来处理
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctx"></param>
        /// <param name="dealToDoByActivityIdData"></param>
        /// <returns></returns>
        public UnifiedProcessResult<T> DealToDoByActivityId<T>(Context ctx, DealToDoByActivityIdData dealToDoByActivityIdData)
        {
            var p = new UPDealToDoByActivityIdProcess<T>(dealToDoByActivityIdData);


            return Handle<DealToDoByActivityIdData, T>(ctx, p, Msg.XTMsgType.DealToDoDataByActivityId);
        }

        /// <summary>
        /// 验证请购消息进度是否已推送了订单
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ctx"></param>
        /// <param name="baseData"></param>
        /// <returns></returns>
        public UnifiedProcessResult<T> CheckPurchase<T>(Context ctx, UnifiedProcessBaseData baseData)
        {
            var p = new UPCheckPurchaseProcess<T>(baseData);

            // Passes XTMsgType.UnKnown with logging off. AssembleMsg and GetLogData still run, but
            // WriteLog is skipped, so the outcome reaches the caller only through the returned
            // object.
            return Handle<UnifiedProcessBaseData, T>(ctx, p, Msg.XTMsgType.UnKnown, false);
        }

        /// <summary>
        /// 私有方法，用于统一处理数据
        /// </summary>
        /// <typeparam name="inP"></typeparam>
        /// <typeparam name="outP"></typeparam>
        /// <param name="ctx"></param>
        /// <param name="processExecute"></param>
        /// <param name="mstType"></param>
        /// <returns></returns>
        private UnifiedProcessResult<outP> Handle<inP, outP>(Context ctx, IUnifiedProcessExecute<inP, outP> processExecute, Msg.XTMsgType mstType,bool isRecordLog = true)
        {
            // Both start as null so that the finally block sees whatever was assigned before a
            // failure.
            UnifiedProcessResult<outP> ret = null;   
            Msg.ErrorLogMessage rltMsg = null;
            try
            {
                 // Execute does the request-specific work. If it throws, ret stays null until the
                 // catch replaces it.
                 ret = processExecute.Execute(ctx);

                 // This is built inside the try, so an exception from GetLogData also lands in the
                 // catch. The catch then discards an already successful result and reports
                 // OtherException instead.
                 rltMsg = AssembleMsg(processExecute, ret, mstType);
            }
            catch(Exception ex)
            {
                // The exception is not rethrown. ex.ToString() keeps the message and stack trace
                // in Error, which AssembleMsg then serialises into the log input.
                ret = new UnifiedProcessResult<outP>(false,ExecuteStatus.OtherException);
                ret.Error = ex.ToString();
                
                rltMsg = AssembleMsg(processExecute, ret, mstType);
            }
            finally
            {
                // Runs after success and after a caught exception alike. Among the callers shown,
                // only CheckPurchase passes false.
                if (isRecordLog)
                {
                    WriteLog(ctx, ret, rltMsg);
                }                
            }

            return ret;
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <typeparam name="outP"></typeparam>
        /// <param name="ctx"></param>
        /// <param name="ret"></param>
        /// <param name="rltMsg"></param>
        private void WriteLog<outP>(Context ctx, UnifiedProcessResult<outP> ret, Msg.ErrorLogMessage rltMsg)
        {
            // Any exception while logging is caught and written through Logger.Error, so a logging
            // failure does not change the result that Handle returns.
            try
            {
                //记录日志
                new App.Core.Messages.XunTong.XunTongLogService(ctx).SetYunZhiJiaUnifiedLogInfo(ctx, rltMsg);

                // The normal entry has already been written for every outcome. A success whose
                // message id is 0 stops here, while a failure, or a success with an id of 5, goes
                // on toward the error log.
                if (ret.Success && rltMsg.id == 0)
                {
                    return;
                }          
                
                //记录错误日志
                if(rltMsg.msgType != Msg.XTMsgType.ModelDataInit)
                {
                    // ModelDataInit messages are left out of the error log even when they failed;
                    // every other tag reaches it.
                    new App.Core.Messages.XunTong.XunTongErrorLogService(ctx).SetYunZhiJiaUnifiedErrorInfo(ctx, rltMsg);
                }                
            }
            catch (Exception ex)
            {
                // Records the serialised log message with the exception, so the entry that could
                // not be stored still appears in the platform log.
                Kingdee.BOS.Log.Logger.Error("BOS", $"YZJUnifiedProcessService.WriteLog {JsonUtil.Serialize(rltMsg,true)}",ex);
            }
        }

        /// <summary>
        /// Builds the log input from the result: the success flag, the tag, and the whole result as
        /// JSON in ErroInfo, even on success. The process object's GetLogData turns this into the
        /// ErrorLogMessage, so each process class decides the id and content that WriteLog acts on.
        /// </summary>
        private Msg.ErrorLogMessage AssembleMsg<inP, outP>(IUnifiedProcessExecute<inP, outP> processExecute, UnifiedProcessResult<outP> rlt, Msg.XTMsgType mstType)
        {
            UnifiedProcesssLog logInfo = new UnifiedProcesssLog();
            logInfo.IsSccess = rlt.Success;
            logInfo.MsgType = mstType;
            logInfo.ErroInfo = JsonUtil.Serialize(rlt,true);

            var msg = processExecute.GetLogData(logInfo);

            return msg;
        }
        
    }
}

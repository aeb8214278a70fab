/*
 * Writes the results of a monitoring-scheme run through WarnWriter. RecordOutNumberResult picks
 * the writer call from the run status to record over-limit messages for the normal receivers, and
 * turns any failure into an Error status on runResult instead of rethrowing. RecordParserResult
 * trims the run messages, adds the result to the writer and backs it up, logging and swallowing
 * any failure.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Threading;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Message;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.WorkflowMember;
using Kingdee.BOS.Util;
using Kingdee.BOS.Log;

#endregion

namespace Kingdee.BOS.App.Core.Warn.Parser
{
    /// <summary>
    /// 记录监控方案执行结果信息
    /// </summary>
    public class ExcuteWarnParseResultRecord
    {


        /// <summary>
        /// 记录超量执行结果
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="warnSchedule"></param>
        /// <param name="runResult"></param>
        /// <param name="warnMessage"></param>
        public void RecordOutNumberResult(Context ctx, WarnSchedule warnSchedule, WarnParseRunResult runResult, WarnMessage warnMessage)
        {
            try
            {
                // Only the two over-limit statuses write anything, and any other status does
                // nothing. Both branches fetch receivers the same way and differ only in the
                // WarnWriter method called.
                if (runResult.ExecuteStatus == WarnEnums.ExecuteStatus.OutOfWarnNumber)
                {
                    //获取该方案的超量处理人
                    List<UserMember> receivers = new WarnMessageReceiverService().GetWarnMessageNomalReceivers(ctx, warnMessage);//指定人员
                    new WarnWriter(ctx).RecordWarnMessageWhenOutOff(receivers, warnMessage, warnSchedule);
                }
                else if (runResult.ExecuteStatus == WarnEnums.ExecuteStatus.OutOfWarnTotalNumber)
                {
                    //获取该方案的消息指定接收人
                    List<UserMember> receivers = new WarnMessageReceiverService().GetWarnMessageNomalReceivers(ctx, warnMessage);//指定人员
                    new WarnWriter(ctx).RecordWarnMessageWhenOutOffTotal(receivers, warnMessage, warnSchedule);
                }
            }
            catch (Exception ex)
            {
                // The failure is reported through runResult rather than thrown, so the caller sees
                // Error plus the exception message, or an empty string when that message is null.
                runResult.ExecuteStatus = WarnEnums.ExecuteStatus.Error;
                runResult.Message = (ex.Message ?? "").ToString();
                if (ex is System.Threading.ThreadAbortException)
                {
                    // Only a run that has lasted over 50 seconds gets the timeout text. For
                    // example, at 60 seconds the message is replaced and the code is set, while at
                    // 30 seconds the exception message is kept.
                    if (runResult.TimeSpan.RealTimeSpan.TotalSeconds > 50)
                    {
                        string msg = ResManager.LoadKDString("原因可能是方案执行超时，当前监控方案的数据量过大，请调整监控条件缩小监控数据量后重新执行！", "002420000006231", SubSystemType.BOS);
                        runResult.MessageCode = "BAS_YWJK_SOLUTION_RUN_TIMEOUT";
                        runResult.Message = string.Format(ResManager.LoadKDString("业务监控执行失败：{0}", "002002030024345", SubSystemType.BOS), msg);
                    }
                    // ResetAbort must run inside this catch of the abort exception; it cancels the
                    // abort that the runtime would otherwise re-raise when the block ends.
                    Thread.ResetAbort();
                }
                Logger.Error("BAS", string.Format("excuting warn id '{0}' record parse outofwarnnumber is error.", warnSchedule.WarnId), ex);
                //表示已经处理线程终止中断异常，不再抛出，否则影响后续任务执行
                return;
            }
        }

        /// <summary>
        /// 执行监控方案过程中解析结果写入监控方案后台配置实体
        /// 不能抛出异常，直接记录
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="warnMessage">消息</param>
        /// <param name="warnSchedule">监控方案</param>
        /// <param name="runResult">运行结果</param>
        public void RecordParserResult(Context ctx, WarnMessage warnMessage, WarnSchedule warnSchedule, WarnParseRunResult runResult)
        {
            WarnWriter writer = new WarnWriter(ctx);
            try
            {
                //截取执行消息的前300字符，避免字符过长
                string substringMessage = WarnParserHelper.Substring(runResult.Message, 300);
                // Both the message and its localized counterpart are cut to 300 characters before
                // the result is stored.
                runResult.Message = substringMessage;
                runResult.Message_L = WarnParserHelper.Substring(runResult.Message_L, 300);
                //将执行通过的消息写入执行结果缓存中
                writer.AddExecuteResult(warnSchedule, warnMessage, runResult);
                //备份执行结果到执行历史
                writer.BackupExecuteResult(ctx);
            }
            catch (Exception ex)
            {
                // Any failure, including one in AddExecuteResult or BackupExecuteResult, is only
                // logged at Info level, and the caller is never told.
                Logger.Info("BOS", string.Format("recording parser result is error in warn parser.stack:{0}", ex.ToString()));
            }
        }
    }
}

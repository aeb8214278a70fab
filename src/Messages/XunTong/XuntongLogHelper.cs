/*
 * Helpers around YunZhiJia message sending: several WriteXTLog overloads write message and result
 * details to the application log, some only when configuration switches allow, and StringtoEmpty
 * trims values for storage. SaveErrorLogInfo and SaveXunTongLogInfo turn a sent message and its
 * result into an ErrorLogMessage and store it through XunTongErrorLogService or XunTongLogService.
 * They then use the returned row id to save one receiver record per source user via
 * SaveYunzhiJiaReceivers.
 */
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Log;
using Kingdee.BOS.Msg;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Kingdee.BOS.App.Core.Messages.XunTong
{
    /// <summary>
    /// Holds only static members and keeps no state.
    /// </summary>
    public class XuntongLogHelper
    {
        public static void WriteXTLog(AbstractXTMessage message, XTSendResult result,String msgType)
        {
            // Writes three entries per call: the source and summary, the full message serialized
            // with Json.NET, and the serialized result.
            Logger.Info(String.Format("BOS SendXunTongLog {0} info:",msgType), String.Format("msgSource:{0} msgSummary:{1}", message.msgSource, message.msgSummary));
            Logger.Info(String.Format("BOS SendXunTongLog {0} message:",msgType), JsonConvert.SerializeObject(message));
            Logger.Info(String.Format("BOS SendXunTongLog {0} result:", msgType), JsonConvert.SerializeObject(result));

        }

        public static void WriteXTLog(AbstractXTMessage message, String msgType)
        {
            Logger.Info(String.Format("BOS SendXunTongLog {0} info:", msgType), String.Format("msgSource:{0} msgSummary:{1}", message.msgSource, message.msgSummary));
            Logger.Info(String.Format("BOS SendXunTongLog {0} message:", msgType), JsonConvert.SerializeObject(message));

        }

        public static void WriteXTLog(XTSendResult result, String msgType)
        {
            Logger.Info(String.Format("BOS SendXunTongLog {0} result:", msgType), JsonConvert.SerializeObject(result));

        }

        public static void WriteXTLog(String message,String msgType)
        {
            Logger.Info(String.Format("BOS SendXunTongLog {0}:",msgType), message);
        }


        /// <summary>
        /// 写全量日志
        /// </summary>
        /// <param name="message"></param>
        public static void WriteXTLog(String message)
        {
            // Written only when the IsShowAllXTMessage setting is on.
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                Logger.Info("BOS SendXunTongLog", message);
            }
        }
    
       /// <summary>
       /// 写入Debug日志
       /// </summary>
       /// <param name="obj"></param>
        public static void WritXTDebugLog(Object obj)
        {
            // Logs the JSON form of obj only when debug logging is enabled; a serialization error
            // is logged by its message instead of being thrown.
            if (KDConfiguration.Current.IsStartWriteDebugLog)
            {
                try
                {
                    Logger.Info("BOS WritXTDebugLog", Kingdee.BOS.JSON.KDObjectConverter.SerializeObject(obj));

                }
                catch (Exception ex)
                {
                    Logger.Info("BOS WritXTDebugLog", ex.Message);
                }
               
            }
        }
        /// <summary>
        /// 业务写入日志
        /// </summary>
        /// <param name="message"></param>
        public static XTSendResult WriteXTLog(XTSendResult result,String msgType,String message)
        {
            // The log line depends on the setting, but result.Msg is always set and the same
            // result instance is returned, so the call can be used inline where the result is
            // needed.
            if (KDConfiguration.Current.IsShowAllXTMessage)
            {
                Logger.Info(String.Format("BOS SendXunTongLog {0} message:", msgType), message);
            }
            result.Msg = message;
            return result;
        }
        /// <summary>
        /// 转换数据
        /// </summary>
        /// <param name="date"></param>
        /// <param name="strlength"></param>
        /// <returns></returns>
        public static string StringtoEmpty(Object date, int strlength = 100)
        {
            // Null, empty or whitespace-only values give an empty string; otherwise the ToString
            // text is kept up to strlength characters, e.g. a 2500-character error with strlength
            // 2000 keeps its first 2000.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(date))
            {
                return "";
            }
            if (date.ToString().Length>strlength)
            {
                return date.ToString().Substring(0, strlength);
            }
            return date.ToString();
        }
        /// <summary>
        /// 保存错误日志信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msg"></param>
        /// <param name="result"></param>
        /// <param name="msgType"></param>
        public static void SaveErrorLogInfo(Context ctx, AbstractXTMessage msg, XTSendResult result, XTMsgType msgType)
        {

            // The log entry takes its id from the message's dbId and its body from the message
            // serialized as JSON; it is always recorded as a failure.
            ErrorLogMessage logmsg = new ErrorLogMessage();
            logmsg.id = msg.dbId;
            logmsg.msgSource = msg.msgSource;
            logmsg.msgSummary = msg.msgSummary;
            logmsg.isSuccess = false;
            logmsg.msgBody = JsonConvert.SerializeObject(msg);
            logmsg.msgtime = DateTime.Now;
            logmsg.msgType = msgType;
            // The row id returned here is passed on, so receivers are stored against the same row
            // and flagged as error-log receivers.
            int fid = new XunTongErrorLogService(ctx).SetErrorInfo(ctx, result, logmsg);
            SaveYunzhiJiaReceivers(fid, msg, ctx, true);
        }
        /// <summary>
        /// 保存消息发送日志信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msg"></param>
        /// <param name="result"></param>
        public static void SaveXunTongLogInfo(Context ctx, AbstractXTMessage msg, XTSendResult result,XTMsgType msgType)
        {

            // Logging happens only when IsLogAllXTMessage is on and the message is not a resend
            // marked IsBackMsg.
            if (KDConfiguration.Current.IsLogAllXTMessage && !msg.IsBackMsg)
            {
                
                ErrorLogMessage logmsg = new ErrorLogMessage();
                logmsg.id = msg.dbId;
                logmsg.msgSource = msg.msgSource;
                logmsg.msgSummary = msg.msgSummary;
                logmsg.isSuccess = false;
                logmsg.msgBody = JsonConvert.SerializeObject(msg);
                logmsg.msgtime = DateTime.Now;
                logmsg.msgType = msgType;
                // The success flag comes from the send result and decides the "1"/"0" status that
                // XunTongLogService stores.
                logmsg.isSuccess = result.IsSuccess;
                // When the result carries no message text, its Data is used instead, so the row's
                // error column holds the response data.
                if(string.IsNullOrEmpty(result.Msg))
                {
                    result.Msg = result.Data;
                }
                // A return of 0, from logging being disabled or a failed insert, makes
                // SaveYunzhiJiaReceivers do nothing.
                int fid = new XunTongLogService(ctx).SetYunZhiJiaLogInfo(ctx, result, logmsg);
                SaveYunzhiJiaReceivers(fid, msg, ctx, false);
            }
        }
        /// <summary>
        /// 保存日志接收人信息
        /// </summary>
        /// <param name="fid"></param>
        /// <param name="msg"></param>
        /// <param name="ctx"></param>
        private static void SaveYunzhiJiaReceivers(int fid,AbstractXTMessage msg, Context ctx,bool isErrLog)
        {
            // fid 0 means no log row was written, so there is nothing to attach receivers to.
            if (fid == 0)
            {
                return;
            }
            if (msg.SourceUsers == null || msg.SourceUsers.Count == 0)
            {
                return;
            }
            try
            {
                List<YunZhiJiaMsgReceiver> yunZhiJiaMsgReceivers = new List<YunZhiJiaMsgReceiver>();
                // Builds one receiver record per source user, each carrying the log row id, the
                // user id, the open id and whether the row belongs to the error log.
                foreach (XTReceiverInfo receiver in msg.SourceUsers)
                {
                    YunZhiJiaMsgReceiver receiverInfo = new YunZhiJiaMsgReceiver()
                    {
                        Fid = fid,
                        UserId = receiver.UserId,
                        OpenId = receiver.OpenId,
                        IsErroMsg = isErrLog
                    };
                    yunZhiJiaMsgReceivers.Add(receiverInfo);
                }
                // All records are saved in one call; any failure is logged as an error and not
                // rethrown, so the log row stays without receivers.
                IUserXunTongService userXunTongService = ServiceFactory.GetService<IUserXunTongService>(ctx);
                userXunTongService.SaveYunzhijiaLogReceiver(ctx, yunZhiJiaMsgReceivers);

            }
            catch (Exception ex)
            {
                Logger.Error("BAS", "XuntongLogHelper.SaveYunzhiJiaReceivers", ex);
            }
        }
    }
}

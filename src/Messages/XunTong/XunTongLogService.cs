/*
 * Records YunZhiJia message sends in T_BAS_YUNZHIJIALOG and later re-checks them. A send result or
 * a third-party log entry becomes one row, keyed by an id drawn from a sequence, with FISSUCCESS
 * stored as "1" or "0". GetLogList reads back the rows marked "1" from the last hour.
 * XuntongRepeatSendMessage takes such a message and asks the YunZhiJia open API, through
 * GetMsgState, for each receiver's unhandled and handled counts. It resends once through
 * XunTongErrorLogService when items remain, and UpdateLogStatus then rewrites the row's status and
 * check text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.YunZhiJia;
using Kingdee.BOS.Util;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Messages;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Msg;
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.Messages.XunTong
{
    /// <summary>
    /// 云之家消息发送日志服务类
    /// </summary>
    public class XunTongLogService: AppServerObject
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx"></param>
        internal XunTongLogService(Context ctx):base(ctx)
        {

        }

        /// <summary>
        /// 写云之家客户端返回结果的日志
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="result"></param>
        /// <param name="logmsg"></param>
        public int SetYunZhiJiaLogInfo(Context ctx, XTSendResult result, ErrorLogMessage logmsg)
        {
            // Any failure while reading the settings or writing the row is swallowed and reported
            // as 0, the same value returned when logging is switched off; SaveYunzhiJiaReceivers
            // treats 0 as no row and saves nothing.
            try
            {
                YunZhiJiaInfo yzj = ServiceFactory.GetYunZhiJiaService(ctx).GetYunZhiJiaInfo(ctx);
                // Nothing is logged when the YunZhiJia settings are missing or message sending is
                // turned off.
                if (ObjectUtils.IsNullOrEmpty(yzj) || !yzj.IsSendMsg)
                {
                    return 0;
                }

                SequenceReader reader = new SequenceReader(ctx);

                // Reserves exactly one new key from the sequence named T_BAS_YUNZHIJIAERROR;
                // ids[0] becomes both FID and the return value.
                int[] ids = reader.GetSequence<int>("T_BAS_YUNZHIJIAERROR", 1).ToArray();
                //先插入日志表

                String strInsert = "insert into T_BAS_YUNZHIJIALOG(FID,FMSGSOURCE,FMSGSUMMARY,FINTERFACETYPE,FDATETIME,FMSGINFO,FYUNZHIJIAMSGINFO,FERRORINFO,FISSUCCESS,FSENDUSERID)\r\n" +
                               "                               values(@FID,@FMSGSOURCE,@FMSGSUMMARY,@FINTERFACETYPE,@FDATETIME,@FMSGINFO,@FYUNZHIJIAMSGINFO,@FERRORINFO,@FISSUCCESS,@FSENDUSERID)";


                List<SqlParam> pars = new List<SqlParam>();
                pars.Add(new SqlParam("@FID", KDDbType.Int32, ids[0]));
                // StringtoEmpty turns null or blank into an empty string and cuts to 100
                // characters by default, so a 150-character source is stored as its first 100
                // characters.
                pars.Add(new SqlParam("@FMSGSOURCE", KDDbType.String, XuntongLogHelper.StringtoEmpty(logmsg.msgSource)));
                pars.Add(new SqlParam("@FMSGSUMMARY", KDDbType.Text, XuntongLogHelper.StringtoEmpty(logmsg.msgSummary)));
                // The message type is stored as its numeric enum value in text, e.g. a type with
                // value 3 is written as "3"; GetLogList parses it back with Enum.Parse.
                pars.Add(new SqlParam("@FINTERFACETYPE", KDDbType.AnsiString, ((int)logmsg.msgType).ToString()));
                pars.Add(new SqlParam("@FDATETIME", KDDbType.DateTime, logmsg.msgtime));
                pars.Add(new SqlParam("@FMSGINFO", KDDbType.Text,logmsg.msgBody));
                pars.Add(new SqlParam("@FYUNZHIJIAMSGINFO", KDDbType.Text, result.BodyInfo));
                // The client's response text is cut to 2000 characters for the error column, while
                // FYUNZHIJIAMSGINFO keeps the full body.
                pars.Add(new SqlParam("@FERRORINFO", KDDbType.String, XuntongLogHelper.StringtoEmpty(result.Msg, 2000)));

                // Status "1" means the send reported success; only rows with this status are later
                // picked up by GetLogList.
                pars.Add(new SqlParam("@FISSUCCESS", KDDbType.Text, result.IsSuccess ? "1" : "0"));
                pars.Add(new SqlParam("@FSENDUSERID", KDDbType.Int64, ctx.UserId));

                DBUtils.Execute(ctx, strInsert, pars);
                return ids[0];
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// 第三方系统插入云之家消息日志
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="logmsg"></param>
        public int SetYunZhiJiaUnifiedLogInfo(Context ctx, ErrorLogMessage logmsg)
        {
            // Unlike SetYunZhiJiaLogInfo, this variant neither checks whether sending is enabled
            // nor catches errors, so a sequence or insert failure reaches the caller.
            SequenceReader reader = new SequenceReader(ctx);

            int[] ids = reader.GetSequence<int>("T_BAS_YUNZHIJIAERROR", 1).ToArray();
            //先插入日志表

            String strInsert = "insert into T_BAS_YUNZHIJIALOG(FID,FMSGSOURCE,FMSGSUMMARY,FINTERFACETYPE,FDATETIME,FMSGINFO,FYUNZHIJIAMSGINFO,FERRORINFO,FISSUCCESS,FSENDUSERID)\r\n" +
                           "                               values(@FID,@FMSGSOURCE,@FMSGSUMMARY,@FINTERFACETYPE,@FDATETIME,@FMSGINFO,@FYUNZHIJIAMSGINFO,@FERRORINFO,@FISSUCCESS,@FSENDUSERID)";


            List<SqlParam> pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FID", KDDbType.Int32, ids[0]));
            pars.Add(new SqlParam("@FMSGSOURCE", KDDbType.String, XuntongLogHelper.StringtoEmpty(logmsg.msgSource)));
            pars.Add(new SqlParam("@FMSGSUMMARY", KDDbType.Text, XuntongLogHelper.StringtoEmpty(logmsg.msgSummary)));
            pars.Add(new SqlParam("@FINTERFACETYPE", KDDbType.AnsiString, ((int)logmsg.msgType).ToString()));
            pars.Add(new SqlParam("@FDATETIME", KDDbType.DateTime, logmsg.msgtime));
            pars.Add(new SqlParam("@FMSGINFO", KDDbType.Text, logmsg.msgBody));
            // Here the raw data supplied with the entry goes into FYUNZHIJIAMSGINFO, truncated to
            // 2000 characters.
            pars.Add(new SqlParam("@FYUNZHIJIAMSGINFO", KDDbType.Text, XuntongLogHelper.StringtoEmpty(logmsg.OriginalData, 2000)));
            pars.Add(new SqlParam("@FERRORINFO", KDDbType.String, XuntongLogHelper.StringtoEmpty(logmsg.errorInfo, 2000)));
            // Maps the entry's flag to the same "1"/"0" codes that SetYunZhiJiaLogInfo writes.
            string issuccess = "1";

            if (!logmsg.isSuccess)
            {
                issuccess = "0";
            }

            pars.Add(new SqlParam("@FISSUCCESS", KDDbType.Text, issuccess));
            pars.Add(new SqlParam("@FSENDUSERID", KDDbType.Int64, ctx.UserId));

            DBUtils.Execute(ctx, strInsert, pars);
            return ids[0];
        }

        /// <summary>
        /// 获取消息对象集合
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public List<ErrorLogMessage> GetLogList(Context ctx)
        {
            // Selects only rows with status 1 whose FDATETIME lies less than 60 minutes before the
            // database's current time, using SQL Server DATEDIFF and GETDATE; DATEDIFF counts
            // minute boundaries crossed, so a row whose difference comes out as 59 is returned and
            // one at 60 is not.
            string sql = string.Format("SELECT FID,FMSGSOURCE,FINTERFACETYPE,FDATETIME,FMSGINFO,FIsSuccess FROM T_BAS_YUNZHIJIALOG where FIsSuccess=1  and DATEDIFF(MINUTE,FDATETIME,GETDATE()) <60  ");
            List<ErrorLogMessage> messageList = new List<ErrorLogMessage>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    // Only id, source, type, time and body are filled; summary, success flag and
                    // error text stay at their defaults.
                    ErrorLogMessage message = new ErrorLogMessage();
                    message.id = DBReaderUtils.GetInt(reader, "FID");
                    message.msgSource = DBReaderUtils.GetString(reader, "FMSGSOURCE");
                    // Enum.Parse accepts the numeric text written at insert time; text that is
                    // neither a number nor a member name throws and ends the whole read.
                    message.msgType = (XTMsgType)Enum.Parse(typeof(XTMsgType), DBReaderUtils.GetString(reader, "FINTERFACETYPE"));
                    message.msgtime = DBReaderUtils.GetDateTime(reader, "FDATETIME");
                    message.msgBody = DBReaderUtils.GetString(reader, "FMSGINFO");
                    messageList.Add(message);
                }
                reader.Close();
            }
            return messageList;
        }


        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msg"></param>
        public void UpdateLogStatus(Context ctx, ErrorLogMessage msg)
        {
            try
            {
                string updateStatuSql = "update T_BAS_YUNZHIJIALOG set FIsSuccess=@FIsSuccess,FERRORINFO=@FERRORINFO where FID=@FID ";
                List<SqlParam> dbParams = new List<SqlParam>();
                // The flag is written as a code: true becomes "2" and false becomes "1", so a
                // message written as true leaves the status-1 set read by GetLogList, while a
                // false one stays in it.
                dbParams.Add(new SqlParam("@FIsSuccess", KDDbType.String, msg.isSuccess ? "2" : "1"));
                dbParams.Add(new SqlParam("@FERRORINFO", KDDbType.String, msg.errorInfo));
                // The id is bound as a string parameter and compared with FID by the database.
                dbParams.Add(new SqlParam("@FID", KDDbType.String, msg.id));
                DBUtils.Execute(ctx, updateStatuSql, dbParams);

            }
            catch (Exception ex)
            {
                // Update failures are only logged, never rethrown.
                Logger.Info("BOS YZJUpdateLogStatus", ex.Message);
            }
        }

        /// <summary>
        /// 消息补发
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msg"></param>
        public void XuntongRepeatSendMessage(Context ctx, ErrorLogMessage msg)
        {
            // Any exception, including invalid JSON in msgBody, is swallowed and leaves the row
            // unchanged.
            try
            {
                IXunTongService xunTongService = ServiceFactory.GetXunTongService(ctx);
                string msgId = string.Empty;
                string appid = string.Empty;
                JSONArray users = new JSONArray();
                JSONObject info = JSONObject.Parse(msg.msgBody);
                info.TryGetValue<string>("TodoMsgIds", string.Empty, out msgId);
                info.TryGetValue<string>("MsgAppID", string.Empty, out appid);
                
                // If Users is absent, the empty array created above stays in place, and
                // CheckUserInfo then rejects it.
                info.TryGetValue<JSONArray>("Users", users, out users);
                // Checks run only for messages sent to named users that also carry both a message
                // id and an app id; broadcasts and incomplete bodies leave the log row untouched.
                if(CheckUserInfo(users)&&!ObjectUtils.IsNullOrEmptyOrWhiteSpace(msgId)&& !ObjectUtils.IsNullOrEmptyOrWhiteSpace(appid))
                {
                    string SendInfo = string.Empty;
                    bool IsSuccess = true;
                    bool resent = false;
                    // Each user is queried separately; SendInfo is overwritten for every user, so
                    // the stored text describes the last user checked.
                    foreach (string ss in users)
                    {
                        ResultInfo<XTMsgState> result = GetMsgState(ctx, appid, msgId, ss);
                        SendInfo = String.Format(ResManager.LoadKDString("检查时间:{0}  Openid:{1} Info:{2}", "002002030032718", SubSystemType.BOS, new object[0]), DateTime.Now, ss, result.Message);
                        // Reset per user, so a check that fails or still shows pending items does
                        // not carry the previous user's success forward.
                        msg.isSuccess = false;
                        if (result.Successful)
                        {
                            // For to-do messages whose handled count is above 1 the state is left
                            // as it is and no resend happens.
                            if (msg.msgType == XTMsgType.Todo && result.Result.dealCount > 1)
                            {
                                IsSuccess = IsSuccess == true ? true : false;
                            }
                            else
                            {
                                // No unhandled items left counts as delivered for this user;
                                // otherwise the message is resent.
                                if (result.Result.undelCount == 0 && result.Result.undelCount == 0)
                                {
                                    msg.isSuccess = IsSuccess;
                                }
                                else if (!resent)
                                {
                                    // resent limits the resend to one call per check, even when
                                    // several users still have unhandled items; IsBackMsg marks
                                    // the copy as a resend.
                                    resent = true;
                                    msg.IsBackMsg = true;
                                    XunTongErrorLogService errService = new XunTongErrorLogService(ctx);
                                    errService.XuntongRepeatSendMessage(ctx, msg);
                                }
                            }
                
                        }
                    }
                    // Whatever the per-user results, the row is then written with status 2 and the
                    // last user's check text.
                    msg.isSuccess = true;
                    msg.errorInfo = SendInfo;
                    UpdateLogStatus(ctx, msg);
                }
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// 判断用户为空不做处理
        /// </summary>
        /// <param name="users"></param>
        /// <returns></returns>
        public bool CheckUserInfo(JSONArray users)
        {
            // True only for a non-empty list of specific receivers; a list containing either
            // broadcast marker, e.g. ["u1","PUSH_ALL_USERS"], returns false.
            if (!users.IsNullOrEmpty()&&users.Count()>0  &&!users.Contains("PUSH_ALL_USERS")&&!users.Contains("PUSH_PUB_USERS"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取消息状态
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="appid"></param>
        /// <param name="msgId"></param>
        /// <param name="openId"></param>
        /// <returns></returns>
        private ResultInfo<XTMsgState> GetMsgState(Context ctx, string appid, string msgId, string openId)
        {
            // Starts as unsuccessful; every failure path below only fills Message, so callers must
            // check Successful before reading Result.
            ResultInfo<XTMsgState> result = new ResultInfo<XTMsgState>();
            result.Successful = false;
            string info = string.Empty;
            try
            {
                IOpenAccessService openAccessService = ServiceFactory.GetYunZhiJiaAccessService(ctx);
                // An access token is requested for the app id on every call, before the status
                // query.
                ReportResult<Token> submitResult = openAccessService.GetAccessToken(ctx, appid, ScopeType.AppId);
                if (submitResult.success)
                {
                    IXunTongService xunTongService = ServiceFactory.GetXunTongService(ctx);
                    ReportResult<string> stateResult = xunTongService.CheckMsgStatus(Context, submitResult.data.accessToken, appid, msgId, openId);
                    if (stateResult.success)
                    {
                        try
                        {
                            // The status reply is parsed as JSON into the pending (undelCount) and
                            // handled (dealCount) counts; a parse error is reported together with
                            // the raw reply.
                            XTMsgState msgState = KDObjectConverter.DeserializeObject<XTMsgState>(stateResult.data);
                            info = string.Format(ResManager.LoadKDString("获取消息状态成功!待办条数:{0} 已办条数:{1}", "002002030032719", SubSystemType.BOS, new object[0]), msgState.undelCount, msgState.dealCount);
                            result.Result = msgState;
                            result.Successful = true;

                        }
                        catch (Exception parseex)
                        {
                            info = string.Format(ResManager.LoadKDString("获取消息状态失败,失败原因:{0}{1}返回信息{2}", "002002030032720", SubSystemType.BOS, new object[0]), parseex.Message, Environment.NewLine, stateResult.data);
                        }
                    }
                    else
                    {
                        info = String.Format(ResManager.LoadKDString("获取消息状态失败,失败原因:{0}", "002002030032721", SubSystemType.BOS, new object[0]), stateResult.error);
                    }
                }
                else
                {
                    info = String.Format(ResManager.LoadKDString("获取消息状态失败,失败原因:{0}", "002002030032721", SubSystemType.BOS, new object[0]), submitResult.error);
                }
            }
            catch (Exception e)
            {
                info = String.Format(ResManager.LoadKDString("获取消息状态失败,失败原因:{0}", "002002030032721", SubSystemType.BOS, new object[0]), e.Message);
            }
            // Message always receives either the success text or the failure reason.
            result.Message = info;
            return result;
        }
    }
}

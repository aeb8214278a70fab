/*
 * Keeps a database log of failed message sends and resends them. A header row in
 * T_BAS_YUNZHIJIAERRORLOG holds one serialized message body with its interface type, summary,
 * source and success flag. Child rows in T_BAS_YUNZHIJIAERRORLOGENTITY share the header's FID and
 * record each later attempt. GetErrorLogList picks the failed headers that are still eligible for
 * retry. XuntongRepeatSendMessage deserializes each body by its type and calls the matching send
 * service, and the outcome is written back through SetErrorInfo, or through
 * SetYunZhiJiaUnifiedErrorInfo for the unified process types. GetXuntongErrorMsg and
 * DeserializeMsgBody read the same log for display and resolve the recipients to platform users.
 */
using Kingdee.BOS.App.Core.Messages.XunTong;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.AppServer;
using Kingdee.BOS.BusinessEntity.YunZhiJia;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Messages;
using Kingdee.BOS.Contracts.YunzhijiaAccess;
using Kingdee.BOS.Core.YunZhiJia;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Msg;
using Kingdee.BOS.Msg.UnifiedProcessModel;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.Messages.XunTong
{
    /// <summary>
    /// Every shown method works on the Context passed to it as a parameter, not on the one given to
    /// the constructor.
    /// </summary>
    public class XunTongErrorLogService : AppServerObject
    {

        /// <summary>
        /// Fills UnifiedDataType once for the type. The twelve types listed are the ones
        /// XuntongRepeatSendMessage routes to HadleUnifiedData instead of the XunTong send service,
        /// so a new unified type must be added here as well as to the branch chain in
        /// HadleUnifiedData.
        /// </summary>
        static XunTongErrorLogService()
        {
            UnifiedDataType = new XTMsgType[]
            {
                XTMsgType.ChangeCopyDataStatusData,
                XTMsgType.ResetProcessDataStatusData,
                XTMsgType.ChangeProcessDataStatusData,
                XTMsgType.DelProcessDataStatusData,
                XTMsgType.ChangeToDoDataStatusData,
                XTMsgType.CopyData,
                XTMsgType.DealToDoByActivityIdData,
                XTMsgType.DelToDoDataStatusData,
                XTMsgType.InitTempleteMsg,
                XTMsgType.RegisterCallBackData,
                XTMsgType.SaveDraftData,
                XTMsgType.ToDoData
            };
        }

        internal XunTongErrorLogService(Context ctx)
            : base(ctx)
        {
        }

        /// <summary>
        /// 获取相同消息体的消息失败记录
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msgdbid">码表ID</param>
        /// <returns></returns>
        private int GetErrorCount(Context ctx, int msgdbid)
        {
            // Because of the left join, the count is the number of joined rows, not the number of
            // entity rows alone. A header with no entity rows gives 1, a header with 3 entity rows
            // gives 3, and a missing header gives 0. The value is the integer ID formatted
            // directly into the text.
            string sql = string.Format(@"SELECT count(*) as  errorcount  FROM T_BAS_YUNZHIJIAERRORLOG log left join T_BAS_YUNZHIJIAERRORLOGENTITY logent on log.FID=logent.FID  WHERE log.FID={0}", msgdbid);
            int eCount = 0;
            using (IDataReader rdr = DBUtils.ExecuteReader(ctx, sql))
            {
                // The aggregate returns a single row, so the loop runs once and eCount ends up
                // holding that row's count.
                while (rdr.Read())
                {
                    eCount = rdr.GetInt32(0);
                }
                rdr.Close();
            }
            return eCount;
        }
        /// <summary>
        /// 获取消息失败记录
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public List<ErrorLogMessage> GetErrorLogList(Context ctx)
        {
            // Selects headers still marked failed (FIsSuccess '0') whose date is on or after the
            // {0} cutoff, filled in below. It keeps only those with no entity rows or with fewer
            // than 3 of them, so a message stops being retried after three recorded attempts. The
            // grouped subquery keeps one output row per header.
            string sql = @"SELECT log.FID,log.FMSGSOURCE,log.FINTERFACETYPE,log.FDATETIME,log.FMSGINFO,log.FIsSuccess,log.FMSGSUMMARY 
                                            FROM T_BAS_YUNZHIJIAERRORLOG log 
                                            left join (select FID, COUNT(1) fcnt from T_BAS_YUNZHIJIAERRORLOGENTITY group by FID) logent on log.fid=logent.fid   
                                            where log.FIsSuccess='0'
                                            and  log.FDATETIME >= to_date('{0}' , 'yyyy-mm-dd hh24:mi:ss') 
                                            and  (logent.fcnt is null or logent.fcnt < 3)
                                            ";
            // The cutoff is one month before the current local time, written in a format that
            // matches the to_date mask 'yyyy-mm-dd hh24:mi:ss' in the query.
            DateTime minDate = DateTime.Now.AddMonths(-1);
            sql = string.Format(sql, minDate.ToString("yyyy-MM-dd HH:mm:ss"));
            List<ErrorLogMessage> list = new List<ErrorLogMessage>();
            using (IDataReader rdr = DBUtils.ExecuteReader(ctx, sql))
            {
                while (rdr.Read())
                {
                    ErrorLogMessage msg = new ErrorLogMessage();
                    msg.id = DBReaderUtils.GetInt(rdr, "FID");
                    msg.msgSource = DBReaderUtils.GetString(rdr, "FMSGSOURCE");
                    // FINTERFACETYPE is stored as the enum's integer value in text form, and
                    // Enum.Parse accepts that numeric string. A value that cannot be parsed
                    // throws, which aborts the whole read.
                    msg.msgType = (XTMsgType)Enum.Parse(typeof(XTMsgType), DBReaderUtils.GetString(rdr, "FINTERFACETYPE"));
                    msg.msgtime = DBReaderUtils.GetDateTime(rdr, "FDATETIME");
                    msg.msgBody = DBReaderUtils.GetString(rdr, "FMSGINFO");
                    msg.msgSummary = DBReaderUtils.GetString(rdr, "FMSGSUMMARY");
                    list.Add(msg);
                }
                rdr.Close();
            }
            return list;
        }
        /// <summary>
        /// 设置消息发送信息(写日记记录)
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="result"></param>
        /// <param name="logmsg"></param>
        public int SetErrorInfo(Context ctx, XTSendResult result, ErrorLogMessage logmsg)
        {
            // Stays 0 unless a new header row is created, so callers get a new FID only for
            // first-time logging. It is also 0 when logging is turned off, when the message is
            // skipped, or when an update is made to an existing header.
            int fid = 0;
            try
            {
                YunZhiJiaInfo mode = ServiceFactory.GetYunZhiJiaService(ctx).GetYunZhiJiaInfo(ctx);
                // Nothing is logged when the Yunzhijia settings are missing or sending is turned
                // off.
                if (ObjectUtils.IsNullOrEmpty(mode) || !mode.IsSendMsg)
                {
                    return fid;
                }
                // Messages from the mobile light-app source are never written to the log.
                if (IsMobileDeptLightAppMsg(logmsg.msgSource))
                {
                    return fid;
                }
                #region sql
                List<SqlObject> list = new List<SqlObject>();
                int iCount = 0;
                SequenceReader seqReader = new SequenceReader(ctx);
                // An id of 0 means the message has no header yet, so a new one is inserted. Any
                // other id means this is a resend of an existing header.
                if (logmsg.id == 0)
                {
                    // Takes one new key from the table's sequence, so the FID is known before the
                    // insert and can be returned to the caller.
                    int[] fids = seqReader.GetSequence<int>("T_BAS_YUNZHIJIAERRORLOG", 1).ToArray();
                    string sqlBase = @"insert into T_BAS_YUNZHIJIAERRORLOG(FID,FMSGSOURCE,FMSGSUMMARY,FINTERFACETYPE,FDATETIME,FMSGINFO,FYUNZHIJIAMSGINFO,FERRORINFO,FSENDUSERID)
                               values(@FID,@FMSGSOURCE,@FMSGSUMMARY,@FINTERFACETYPE,@FDATETIME,@FMSGINFO,@FYUNZHIJIAMSGINFO,@FERRORINFO,@FSENDUSERID)";
                    List<SqlParam> paras = new List<SqlParam>();
                    paras.Add(new SqlParam("@FID", KDDbType.Integer, fids[0]));
                    // Each text value goes through XuntongLogHelper.StringtoEmpty with its own
                    // limit: 100 for source and summary, 6000 for the body, 2000 for the response
                    // body and 1000 for the error text.
                    paras.Add(new SqlParam("@FMSGSOURCE", KDDbType.String, XuntongLogHelper.StringtoEmpty(logmsg.msgSource, 100)));
                    paras.Add(new SqlParam("@FMSGSUMMARY", KDDbType.AnsiString, XuntongLogHelper.StringtoEmpty(logmsg.msgSummary, 100)));
                    // The enum is stored as its integer text, which is the form GetErrorLogList
                    // and GetXuntongErrorMsg parse back.
                    paras.Add(new SqlParam("@FINTERFACETYPE", KDDbType.Lookup, ((int)logmsg.msgType).ToString()));
                    paras.Add(new SqlParam("@FDATETIME", KDDbType.DateTime, logmsg.msgtime));
                    paras.Add(new SqlParam("@FMSGINFO", KDDbType.AnsiString, XuntongLogHelper.StringtoEmpty(logmsg.msgBody, 6000)));
                    paras.Add(new SqlParam("@FYUNZHIJIAMSGINFO", KDDbType.AnsiString, XuntongLogHelper.StringtoEmpty(result.BodyInfo, 2000)));
                    paras.Add(new SqlParam("@FERRORINFO", KDDbType.String, XuntongLogHelper.StringtoEmpty(result.Msg, 1000)));
                    paras.Add(new SqlParam("@FSENDUSERID", KDDbType.BigInt, ctx.UserId));
                    SqlObject sql = new SqlObject(sqlBase, paras);
                    list.Add(sql);
                    fid = fids[0];
                }
                else
                {
                    // Counts the attempts made so far, using GetErrorCount's join-based count,
                    // before this result is applied.
                    iCount = GetErrorCount(ctx, logmsg.id);
                    if (result.IsSuccess)
                    {
                        string sqlBase = @"update T_BAS_YUNZHIJIAERRORLOG set FIsSuccess=@FIsSuccess where FID=@FID ";

                        List<SqlParam> paras = new List<SqlParam>();
                        paras.Add(new SqlParam("@FIsSuccess", KDDbType.String, "1"));
                        paras.Add(new SqlParam("@FID", KDDbType.String, logmsg.id));
                        SqlObject sql = new SqlObject(sqlBase, paras);
                        list.Add(sql);
                        // A success marks the header done and lowers the count by one, so the
                        // success row can still be recorded when the count is at the limit. For
                        // example, with a limit of 3 and a count of 3, the count becomes 2 and the
                        // entity row is inserted.
                        iCount--;
                    }
                    bool existErrorLog = ErrorLogIdExists(ctx, logmsg.id);
                    // An entity row is added only when the header exists and the adjusted count is
                    // below KDConfiguration.Current.AllowedSendMsgCount. If the limit were 3, a
                    // failed retry with a count of 3 would add no row.
                    if (existErrorLog && iCount < KDConfiguration.Current.AllowedSendMsgCount)
                    {
                        int[] fids = seqReader.GetSequence<int>("T_BAS_YUNZHIJIAERRORLOGENTITY", 1).ToArray();
                        string sqlBase = @"insert into T_BAS_YUNZHIJIAERRORLOGENTITY(FID,FEntityID,FEXECUTEDATE,FSTATUS,FERRORINFO)
                               values(@FID,@FEntryID,@FEXECUTEDATE,@FSTATUS,@FERRORINFO)";

                        List<SqlParam> paras = new List<SqlParam>();
                        paras.Add(new SqlParam("@FID", KDDbType.Integer, logmsg.id));
                        paras.Add(new SqlParam("@FEntryID", KDDbType.Integer, fids[0]));
                        paras.Add(new SqlParam("@FEXECUTEDATE", KDDbType.DateTime, logmsg.msgtime));
                        // Convert.ToInt32 on the bool stores "1" for success and "0" for failure.
                        paras.Add(new SqlParam("@FSTATUS", KDDbType.String, Convert.ToInt32(result.IsSuccess).ToString()));
                        paras.Add(new SqlParam("@FERRORINFO", KDDbType.AnsiString, XuntongLogHelper.StringtoEmpty(result.Msg, 1000)));
                        SqlObject sql = new SqlObject(sqlBase, paras);
                        list.Add(sql);
                    }
                }
                // The header update and the entity insert go out together in one batch call. An
                // empty list is passed through as it is when neither statement applies.
                DBUtils.ExecuteBatch(ctx, list);
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure, from the settings lookup to the batch, is logged and swallowed, and
                // the method still returns fid.
                Kingdee.BOS.Log.Logger.Error("xuntong SetErrorInfo", "error：" + ex.Message, ex);
            }
            return fid;
        }

        private bool IsMobileDeptLightAppMsg(string msgSource)
        {
            // The source is matched against both the localized resource text and its default
            // literal, so it is recognized whether the text was stored localized or not.
            string mbdeptLightApp = ResManager.LoadKDString("消息轻应用", "130001000023296", SubSystemType.MOB);
            string mbdeptLightAppDefault = "消息轻应用";
            if (msgSource == mbdeptLightApp || msgSource == mbdeptLightAppDefault)
            {
                return true;
            }
            return false;
        }

        private bool ErrorLogIdExists(Context ctx, int fid)
        {

            string sql = "select COUNT(FID) from T_BAS_YUNZHIJIAERRORLOG where FID = @FID";
            // Returns true when at least one header row has this FID. The entity insert relies on
            // this check so that it never writes rows for a header that does not exist.
            int exits = DBUtils.ExecuteScalar<int>(ctx, sql, 0, new SqlParam("@FID", DbType.Int64, fid));
            return exits > 0;
        }

        /// <summary>
        /// Mirrors SetErrorInfo but takes the outcome from logmsg itself (isSuccess, errorInfo,
        /// OriginalData) rather than from a send result. It does not check the Yunzhijia settings,
        /// and it has no try/catch, so database errors reach the caller.
        /// </summary>
        public int SetYunZhiJiaUnifiedErrorInfo(Context ctx, ErrorLogMessage logmsg)
        {
            int fid = 0;
            if (IsMobileDeptLightAppMsg(logmsg.msgSource))
            {
                return fid;
            }
            #region sql
            List<SqlObject> list = new List<SqlObject>();
            int iCount = 0;
            SequenceReader seqReader = new SequenceReader(ctx);
            if (logmsg.id == 0)
            {
                int[] fids = seqReader.GetSequence<int>("T_BAS_YUNZHIJIAERRORLOG", 1).ToArray();
                string sqlBase = @"insert into T_BAS_YUNZHIJIAERRORLOG(FID,FMSGSOURCE,FMSGSUMMARY,FINTERFACETYPE,FDATETIME,FMSGINFO,FYUNZHIJIAMSGINFO,FERRORINFO,FSENDUSERID)
                               values(@FID,@FMSGSOURCE,@FMSGSUMMARY,@FINTERFACETYPE,@FDATETIME,@FMSGINFO,@FYUNZHIJIAMSGINFO,@FERRORINFO,@FSENDUSERID)";
                List<SqlParam> paras = new List<SqlParam>();
                paras.Add(new SqlParam("@FID", KDDbType.Integer, fids[0]));
                paras.Add(new SqlParam("@FMSGSOURCE", KDDbType.String, XuntongLogHelper.StringtoEmpty(logmsg.msgSource, 100)));
                paras.Add(new SqlParam("@FMSGSUMMARY", KDDbType.AnsiString, XuntongLogHelper.StringtoEmpty(logmsg.msgSummary, 100)));
                paras.Add(new SqlParam("@FINTERFACETYPE", KDDbType.Lookup, ((int)logmsg.msgType).ToString()));
                paras.Add(new SqlParam("@FDATETIME", KDDbType.DateTime, logmsg.msgtime));
                paras.Add(new SqlParam("@FMSGINFO", KDDbType.AnsiString, XuntongLogHelper.StringtoEmpty(logmsg.msgBody, 6000)));
                // For unified messages the stored response field holds logmsg.OriginalData in
                // place of a service response body.
                paras.Add(new SqlParam("@FYUNZHIJIAMSGINFO", KDDbType.AnsiString, XuntongLogHelper.StringtoEmpty(logmsg.OriginalData, 2000)));
                paras.Add(new SqlParam("@FERRORINFO", KDDbType.String, XuntongLogHelper.StringtoEmpty(logmsg.errorInfo, 1000)));
                paras.Add(new SqlParam("@FSENDUSERID", KDDbType.BigInt, ctx.UserId));
                SqlObject sql = new SqlObject(sqlBase, paras);
                list.Add(sql);
                fid = fids[0];
            }
            else
            {
                iCount = GetErrorCount(ctx, logmsg.id);
                // The same count-and-decrement rule as SetErrorInfo applies: a success updates the
                // header and frees one slot under the retry limit.
                if (logmsg.isSuccess)
                {
                    string sqlBase = @"update T_BAS_YUNZHIJIAERRORLOG set FIsSuccess=@FIsSuccess where FID=@FID ";

                    List<SqlParam> paras = new List<SqlParam>();
                    paras.Add(new SqlParam("@FIsSuccess", KDDbType.String, "1"));
                    paras.Add(new SqlParam("@FID", KDDbType.String, logmsg.id));
                    SqlObject sql = new SqlObject(sqlBase, paras);
                    list.Add(sql);
                    iCount--;
                }
                bool existErrorLog = ErrorLogIdExists(ctx, logmsg.id);
                if (existErrorLog && iCount < KDConfiguration.Current.AllowedSendMsgCount)
                {
                    int[] fids = seqReader.GetSequence<int>("T_BAS_YUNZHIJIAERRORLOGENTITY", 1).ToArray();
                    string sqlBase = @"insert into T_BAS_YUNZHIJIAERRORLOGENTITY(FID,FEntityID,FEXECUTEDATE,FSTATUS,FERRORINFO)
                               values(@FID,@FEntryID,@FEXECUTEDATE,@FSTATUS,@FERRORINFO)";

                    List<SqlParam> paras = new List<SqlParam>();
                    paras.Add(new SqlParam("@FID", KDDbType.Integer, logmsg.id));
                    paras.Add(new SqlParam("@FEntryID", KDDbType.Integer, fids[0]));
                    paras.Add(new SqlParam("@FEXECUTEDATE", KDDbType.DateTime, logmsg.msgtime));
                    paras.Add(new SqlParam("@FSTATUS", KDDbType.String, Convert.ToInt32(logmsg.isSuccess).ToString()));
                    paras.Add(new SqlParam("@FERRORINFO", KDDbType.AnsiString, XuntongLogHelper.StringtoEmpty(logmsg.errorInfo, 1000)));
                    SqlObject sql = new SqlObject(sqlBase, paras);
                    list.Add(sql);
                }
            }
            // Runs the collected statements as one batch. An exception here propagates to
            // HandleSpecialUnifiedErrorInfo and from there to its caller.
            DBUtils.ExecuteBatch(ctx, list);
            #endregion
            return fid;
        }

        public XTSendResult XuntongRepeatSendMessage(Context ctx, ErrorLogMessage msg)
        {
            // Unified process types are handled entirely by HadleUnifiedData, and the rest of this
            // method only covers the XunTong message types.
            if (UnifiedDataType.Any(t => t == msg.msgType))
            {
                return HadleUnifiedData(ctx, msg);
            }
            
            XTSendResult result = new XTSendResult();
            try
            {
                IXunTongService xtService = ServiceFactory.GetXunTongService(ctx);
                // Each branch deserializes the stored JSON into its message class and copies the
                // log ID, source, summary and IsBackMsg onto it, so that the service can tie the
                // send back to this log record.
                if (msg.msgType == XTMsgType.TodoStatus)
                {
                    TodoStatusMessage xtmsg = JsonConvert.DeserializeObject<TodoStatusMessage>(msg.msgBody);
                    xtmsg.dbId = msg.id;
                    xtmsg.msgSource = msg.msgSource;
                    xtmsg.msgSummary = msg.msgSummary;
                    xtmsg.IsBackMsg = msg.IsBackMsg;
                    result = xtService.AnsyChangeMsgStatus(ctx, xtmsg);
                }
                else if (msg.msgType == XTMsgType.PlainText)
                {
                    XTPlainTextMessage xtmsg = JsonConvert.DeserializeObject<XTPlainTextMessage>(msg.msgBody);
                    xtmsg.dbId = msg.id;
                    xtmsg.msgSource = msg.msgSource;
                    xtmsg.msgSummary = msg.msgSummary;
                    xtmsg.IsBackMsg = msg.IsBackMsg;
                    result = xtService.AnsySendPlainTextMessage(ctx, xtmsg);
                }
                else if (msg.msgType == XTMsgType.SingleText)
                {
                    XTSingleTextMessage xtmsg = JsonConvert.DeserializeObject<XTSingleTextMessage>(msg.msgBody);
                    xtmsg.dbId = msg.id;
                    xtmsg.msgSource = msg.msgSource;
                    xtmsg.msgSummary = msg.msgSummary;
                    xtmsg.IsBackMsg = msg.IsBackMsg;
                    result = xtService.AnsySendSingleMessage(ctx, xtmsg);
                }
                else if (msg.msgType == XTMsgType.UnReadToDoNammeLink)
                {
                    XunTongMessage xtmsg = JsonConvert.DeserializeObject<XunTongMessage>(msg.msgBody);                    
                    xtmsg.dbId = msg.id;
                    xtmsg.msgSource = msg.msgSource;
                    xtmsg.msgSummary = msg.msgSummary;
                    xtmsg.IsBackMsg = msg.IsBackMsg;
                    // The tuple reports whether a business-approval public account is available.
                    // When it is, its code and key go on the message and it is sent directly;
                    // otherwise it goes through the to-do push.
                    var accounts = ServiceHelper.GetService<IPublicAccountService>().GetBusinessApprovalPublicAcct(ctx);
                    if (accounts.Item1)
                    {
                        xtmsg.PubAcctCode = accounts.Item2;
                        xtmsg.PubAcctKey = accounts.Item3;
                        result = xtService.SendMessage(ctx, xtmsg);
                    }
                    else
                    {
                        result = xtService.AnsyPushToDoMessage(ctx, xtmsg);
                    }
                    
                }
                else if (msg.msgType == XTMsgType.SimpleText)
                {
                    // SimpleText bodies deserialize into the same XTPlainTextMessage class as
                    // PlainText but go to the simple-text send.
                    XTPlainTextMessage xtmsg = JsonConvert.DeserializeObject<XTPlainTextMessage>(msg.msgBody);
                    xtmsg.dbId = msg.id;
                    xtmsg.msgSource = msg.msgSource;
                    xtmsg.msgSummary = msg.msgSummary;
                    xtmsg.IsBackMsg = msg.IsBackMsg;
                    result = xtService.AnsySendSimpleTextMessage(ctx, xtmsg);
                }
                else
                {
                    // An unsupported type throws here, and the catch below turns it into a failed
                    // result.
                    throw new Exception(ResManager.LoadKDString("SendMsgToYunzhijia 无法序列化此消息体", string.Format("{0}", "002002030034887"), SubSystemType.BOS));
                }
                // The time is refreshed only when the send call returns without throwing, so a
                // later SetErrorInfo records the attempt time, not the original time.
                msg.msgtime = DateTime.Now;
            }
            catch (Exception ex)
            {
                // Exceptions become a failed result carrying only the message text, and they are
                // not rethrown.
                result.IsSuccess = false;
                result.Msg = ex.Message;
            }
            // Only successful resends are written back here. A failed resend leaves the log
            // unchanged from this method, so the header stays eligible in GetErrorLogList.
            if (result.IsSuccess)
            {
                SetErrorInfo(ctx, result, msg);
            }
            return result;
        }

        /// <summary>
        /// Assigned only in the static constructor and read through Any in
        /// XuntongRepeatSendMessage.
        /// </summary>
        static readonly XTMsgType[] UnifiedDataType;

        private XTSendResult HadleUnifiedData(Context ctx, ErrorLogMessage msg)
        {
            UnifiedProcessResult<object> result = null;
            IYZJUnifiedProcessService iYZJService = ServiceFactory.GetIYZJUnifiedProcessService(ctx);
            try
            {
                #region
                // Template initialization messages are never resent. A failed result is built, and
                // the refusal is recorded as a failed attempt against the existing header.
                if (msg.msgType == XTMsgType.InitTempleteMsg)
                {
                    string msgDesc = ResManager.LoadKDString("初始化模板消息已经发送云之家消息，不允许手动执行重复发送。", "002002000021958", SubSystemType.BOS);
                    result = new UnifiedProcessResult<object>(false) { Error = msgDesc };
                    msg.errorInfo = msgDesc;
                    msg.isSuccess = false;
                    HandleSpecialUnifiedErrorInfo(ctx, msg);
                }
                else if (msg.msgType == XTMsgType.ToDoData)
                {
                    // Each unified branch sets kDMsgId to the log ID before calling the unified
                    // process service, so the service can refer to this log record.
                    var data = JsonConvert.DeserializeObject<ToDoData>(msg.msgBody);
                    data.kDMsgId = msg.id;
                    result = iYZJService.SendToDoMsg<object>(ctx, data);
                }
                else if (msg.msgType == XTMsgType.CopyData)
                {
                    var data = JsonConvert.DeserializeObject<CopyData>(msg.msgBody);
                    data.kDMsgId = msg.id;
                    result = iYZJService.CopyMsg<object>(ctx, data);
                }
                else if (msg.msgType == XTMsgType.DelToDoDataStatusData)
                {
                    // Deleting a to-do reuses the ChangeToDoDataStatusData shape but calls
                    // DelTodoMsg.
                    var data = JsonConvert.DeserializeObject<ChangeToDoDataStatusData>(msg.msgBody);
                    data.kDMsgId = msg.id;
                    result = iYZJService.DelTodoMsg<object>(ctx, data);
                }
                else if (msg.msgType == XTMsgType.ChangeToDoDataStatusData)
                {
                    var data = JsonConvert.DeserializeObject<ChangeToDoDataStatusData>(msg.msgBody);
                    data.kDMsgId = msg.id;
                    result = iYZJService.ChangeTodoStatusToHandled<object>(ctx, data);
                }
                else if (msg.msgType == XTMsgType.ChangeCopyDataStatusData)
                {
                    var data = JsonConvert.DeserializeObject<ChangeCopyDataStatusData>(msg.msgBody);
                    data.kDMsgId = msg.id;
                    result = iYZJService.ChangeCopyDataToReaded<object>(ctx, data);
                }
                else if (msg.msgType == XTMsgType.DelProcessDataStatusData)
                {
                    // Deleted, completed and reset process states all share the
                    // ChangeProcessDataStatusData body and differ only in which service call they
                    // make.
                    var data = JsonConvert.DeserializeObject<ChangeProcessDataStatusData>(msg.msgBody);
                    data.kDMsgId = msg.id;
                    result = iYZJService.ChangeProssToDeleted<object>(ctx, data);
                }
                else if (msg.msgType == XTMsgType.ChangeProcessDataStatusData)
                {
                    var data = JsonConvert.DeserializeObject<ChangeProcessDataStatusData>(msg.msgBody);
                    data.kDMsgId = msg.id;
                    result = iYZJService.ChangeProssToCompleted<object>(ctx, data);
                }
                else if (msg.msgType == XTMsgType.ResetProcessDataStatusData)
                {
                    var data = JsonConvert.DeserializeObject<ChangeProcessDataStatusData>(msg.msgBody);
                    data.kDMsgId = msg.id;
                    result = iYZJService.ChangeProcessToReset<object>(ctx, data);
                }
                else if (msg.msgType == XTMsgType.RegisterCallBackData)
                {
                    var data = JsonConvert.DeserializeObject<RegisterCallBackData>(msg.msgBody);
                    data.kDMsgId = msg.id;
                    result = iYZJService.RegistCallBack<object>(ctx, data);
                }
                else if (msg.msgType == XTMsgType.SaveDraftData)
                {
                    var data = JsonConvert.DeserializeObject<DraftSaveData>(msg.msgBody);
                    data.kDMsgId = msg.id;
                    result = iYZJService.SaveDraft<object>(ctx, data);
                }
                else if (msg.msgType == XTMsgType.DealToDoByActivityIdData)
                {
                    var data = JsonConvert.DeserializeObject<DealToDoByActivityIdData>(msg.msgBody);
                    data.kDMsgId = msg.id;
                    result = iYZJService.DealToDoByActivityId<object>(ctx, data);
                }
                else
                {
                    throw new Exception(ResManager.LoadKDString("SendMsgToYunzhijia 无法序列化此消息体", string.Format("{0}", "002002030034887"), SubSystemType.BOS));
                }
                #endregion
                // Reached only when the service call returns without throwing. Successful unified
                // calls are not written to the log by this method.
                msg.msgtime = DateTime.Now;
            }
            catch (Exception ex)
            {
                // The whole message, serialized, goes into the log together with the exception, so
                // the failing body can be inspected.
                Logger.Error("BAS", "HadleUnifiedData" + JsonUtil.Serialize(msg, true), ex);
                result = new UnifiedProcessResult<object>(false);
                result.Error = ex.Message;
                // The caller's result carries only ex.Message, while the log row stores the full
                // exception text, including the stack trace, through
                // HandleSpecialUnifiedErrorInfo.
                msg.errorInfo = ex.ToString();
                msg.isSuccess = false;
                HandleSpecialUnifiedErrorInfo(ctx, msg);
            }
            // Converts the unified result into the XTSendResult shape that
            // XuntongRepeatSendMessage returns for every type.
            return new XTSendResult { IsSuccess = result.Success, Msg = result.Error };
        }

        private void HandleSpecialUnifiedErrorInfo(Context ctx, ErrorLogMessage msg)
        {
            // Without a positive log ID there is no header to attach an attempt to. This guard
            // keeps SetYunZhiJiaUnifiedErrorInfo from inserting a new header for a failed unified
            // message.
            if (msg.id <= 0)
            {
                return;
            }
            // Stamps the attempt with the current time, which becomes the entity row's
            // FEXECUTEDATE.
            msg.msgtime = DateTime.Now;
            SetYunZhiJiaUnifiedErrorInfo(ctx, msg);
        }

        /// <summary>
        /// 获取失败消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="logType"></param>
        /// <returns></returns>
        public List<XTLogMessageInfo> GetXuntongErrorMsg(Context ctx, XTLogMsgParam logType)
        {
            string whereSQl = string.Empty;
            List<SqlParam> paras = new List<SqlParam>();

            // Each filter is appended only when it is set. XTMsgType.Default means no type filter,
            // and the type is compared with its integer value.
            if (logType.msgType != XTMsgType.Default)
            {
                whereSQl += string.Format(" and FINTERFACETYPE= {0} ", ((int)logType.msgType).ToString());
            }
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(logType.TodoMsgIds))
            {
                // The value is bound as it is given, with no wildcards added, so the caller
                // supplies any % needed for a partial match against the stored body.
                whereSQl += " and FMSGINFO like  @TodoMsgIds ";
                paras.Add(new SqlParam("@TodoMsgIds", KDDbType.AnsiString, logType.TodoMsgIds));
            }
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(logType.IsSuccess))
            {
                whereSQl += " and FIsSuccess =  @IsSuccess ";
                paras.Add(new SqlParam("@IsSuccess", KDDbType.String, logType.IsSuccess));
            }
            // The left join produces one row per entity row, ordered by header FID. A header with
            // two attempts gives two result items, each with a ResendList holding one attempt, and
            // a header with no attempts gives one item.
            string sql = string.Format(@"SELECT log.FID,FMSGSOURCE,FINTERFACETYPE,FDATETIME,FMSGINFO,FIsSuccess,FMSGSUMMARY,log.FERRORINFO,logent.FEXECUTEDATE,logent.FERRORINFO as tyFERRORINFO,logent.FSTATUS FROM T_BAS_YUNZHIJIAERRORLOG log  
  left join T_BAS_YUNZHIJIAERRORLOGENTITY logent on log.fid=logent.fid where 1=1 {0} order by log.FID ", whereSQl);
            List<XTLogMessageInfo> list = new List<XTLogMessageInfo>();
            using (IDataReader rdr = DBUtils.ExecuteReader(ctx, sql, paras))
            {
                while (rdr.Read())
                {
                    XTLogMessageInfo msg = new XTLogMessageInfo();
                    msg.id = DBReaderUtils.GetInt(rdr, "FID");
                    msg.msgSource = DBReaderUtils.GetString(rdr, "FMSGSOURCE");
                    msg.msgType = (XTMsgType)Enum.Parse(typeof(XTMsgType), DBReaderUtils.GetString(rdr, "FINTERFACETYPE"));
                    msg.msgtime = DBReaderUtils.GetDateTime(rdr, "FDATETIME");
                    msg.msgBody = DBReaderUtils.GetString(rdr, "FMSGINFO");
                    msg.msgSummary = DBReaderUtils.GetString(rdr, "FMSGSUMMARY");
                    msg.errorInfo = DBReaderUtils.GetString(rdr, "FERRORINFO");

                    // Accepts both "0"/"1" and "false"/"true" forms, ignoring case for the words.
                    // Any other value leaves isSuccess at its default.
                    string isSucc = DBReaderUtils.GetString(rdr, "FIsSuccess");
                    if (isSucc.Equals("0") || isSucc.EqualsIgnoreCase("false"))
                    {
                        msg.isSuccess = false;
                    }
                    else if (isSucc.Equals("1") || isSucc.EqualsIgnoreCase("true"))
                    {
                        msg.isSuccess = true;
                    }
                    // A null FEXECUTEDATE marks the joined row as a header with no attempts, and
                    // ResendList is then left unset.
                    if (rdr["FEXECUTEDATE"] != DBNull.Value)
                    {
                        XTLogMsgEntity entity = new XTLogMsgEntity();
                        entity.Time = DBReaderUtils.GetDateTime(rdr, "FEXECUTEDATE");
                        entity.Status = DBReaderUtils.GetString(rdr, "FSTATUS");
                        entity.ErrorInfo = DBReaderUtils.GetString(rdr, "tyFERRORINFO");
                        msg.ResendList = new List<XTLogMsgEntity>();
                        msg.ResendList.Add(entity);
                    }
                    list.Add(msg);
                }
                rdr.Close();
            }
            return list;
        }
       
        /// <summary>
        /// 反序列化messagebody
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msg"></param>
        public void DeserializeMsgBody(Context ctx, XTLogMessageInfo msg)
        {
            try
            {
                ServiceFactory.GetXunTongService(ctx);
                AbstractXTMessage xtmsg = null;
                if (msg.msgType == XTMsgType.TodoStatus)
                {
                    TodoStatusMessage todomsg = JsonConvert.DeserializeObject<TodoStatusMessage>(msg.msgBody);
                    msg.IsDelete = todomsg.IsDelete;
                    xtmsg = todomsg;
                    msg.TodoMsgIds = todomsg.TodoMsgIds;
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(todomsg.TodoMsgIds))
                    {
                        msg.TodoMsgIds = todomsg.MsgIds;
                    }

                }
                else if (msg.msgType == XTMsgType.PlainText)
                {
                    xtmsg = JsonConvert.DeserializeObject<XTPlainTextMessage>(msg.msgBody);
                }
                else if (msg.msgType == XTMsgType.SingleText)
                {
                    xtmsg = JsonConvert.DeserializeObject<XTSingleTextMessage>(msg.msgBody);
                }
                else if (msg.msgType == XTMsgType.UnReadToDoNammeLink)
                {
                    xtmsg = JsonConvert.DeserializeObject<XunTongMessage>(msg.msgBody);
                    msg.TodoMsgIds = ((XunTongMessage)xtmsg).TodoMsgIds;
                    
                }
                else
                {
                    // The exception thrown here is caught below, logged and rethrown.
                    throw new Exception(ResManager.LoadKDString("SendMsgToYunzhijia 无法序列化此消息体", string.Format("{0}", "002002030034887"), SubSystemType.BOS));
                }

                UserXunTongService userXunTongService = new UserXunTongService();
                // Maps the message's recipients to platform users. IDs and names are de-duplicated
                // separately, so the two lists may differ in length and are not index-aligned.
                List<UserMapInfo> userlist = userXunTongService.GetK3CloudUser(ctx, xtmsg.Users);
                msg.UserIds = userlist.Select(a => a.UserId).Distinct().ToList();
                msg.UserNames = userlist.Select(a => a.UserName).Distinct().ToList();
            }
            catch (Exception ex)
            {
                // The failure is logged at Info level with the raw body, then rethrown as a new
                // exception that carries only the message text.
                Logger.Info("BOS DeserializeMsgBody", string.Format("errro:{0}  msginfo:{1}", ex.Message, msg.msgBody));
                throw new Exception(ex.Message);
            }
        }
    }

}

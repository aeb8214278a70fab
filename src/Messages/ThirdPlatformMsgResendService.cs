/*
 * Resends third-party platform messages whose log shows a failed send, and guards each run with a
 * running flag kept as a user parameter. GetEnableResendThirdMsg reads the flag and SaveConfig
 * writes it. Each of the three public entry points checks the flag, sets it before sending and
 * clears it afterwards. ResendMessage sends the rows collected by GetNeedRepeatLogInfos
 * synchronously. ResendChangeTodoMessageByTimeLimit and UpdateTaskMessageStatusBySelected queue
 * their work on MainWorker and clear the flag in the completion callback. A flag saved on an
 * earlier calendar day counts as expired, so a run that never cleared it blocks later runs only
 * until midnight.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.BusinessEntity.ThirdSystem;
using Kingdee.BOS.BusinessEntity.ThirdSystem.MessageLog;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Messages;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.Messages
{
    /// <summary>
    /// 第三方平台消息补发服务
    /// </summary>
    public class ThirdPlatformMsgResendService : IThirdPlatformMsgResendService
    {
        /// <summary>
        /// Key of the user parameter that holds the running flag. All three entry points read and
        /// write this same key, so a run started by one of them refuses the others until it is
        /// cleared or expires.
        /// </summary>
        private const string _userParaType = "StaringResendThirdMSG";

        #region 补发状态
        /// <summary>
        /// 是否允许补发：未在执行中，或执行标记已过期
        /// </summary>
        private bool GetEnableResendThirdMsg(Context ctx)
        {
            // Loaded with user id -1 and the "UserParameter" category, the same pair SaveConfig
            // writes, so both methods address one stored record.
            string configText = new UserParameterService().Load(ctx, _userParaType, -1L, "UserParameter");
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(configText))
            {
                // No stored text means no run has recorded a state yet, so resending is allowed.
                return true;
            }
            // Removes any Root wrapper tags around the stored text so the remainder can be
            // deserialized as ResendSendMsgConfig.
            configText = configText.Replace("<Root>", "").Replace("</Root>", "").Replace("<Root/>", "").Replace("<Root />", "").Trim();
            ResendSendMsgConfig config = KDObjectConverter.DeserializeObject<ResendSendMsgConfig>(configText);
            if (config != null && config.isStarting)
            {
                // Only the date parts are compared. A flag set today at 09:00 still blocks at
                // 23:59, but one saved yesterday gives -1 < 0 and is treated as stale. A null
                // config or a cleared flag falls through to true.
                return config.dt.Date.CompareTo(DateTime.Now.Date) < 0;
            }
            return true;
        }
        /// <summary>
        /// 保存补发执行状态
        /// </summary>
        private void SaveConfig(Context ctx, string type, bool isStarting)
        {
            ResendSendMsgConfig config = new ResendSendMsgConfig();
            config.isStarting = isStarting;
            // The save time is stored with the flag so GetEnableResendThirdMsg can expire it on a
            // later day.
            config.dt = DateTime.Now;
            string configText = KDObjectConverter.SerializeObject(config);
            new UserParameterService().Save(ctx, type, -1L, configText, "UserParameter", true);
        }
        #endregion

        #region 重发消息
        /// <summary>
        /// 补发发送失败的消息
        /// </summary>
        public void ResendMessage(Context ctx)
        {
            // Any exception, including one from the flag check or the query, reaches the outer
            // catch. That catch logs it and clears the flag.
            try
            {
                if (GetEnableResendThirdMsg(ctx))
                {
                    ThirdPlatformMsgService msgService = new ThirdPlatformMsgService();
                    List<LogInfo> logInfos = GetNeedRepeatLogInfos(ctx);
                    if (logInfos.Count > 0)
                    {
                        // The flag is set only when there is something to resend, so an empty
                        // result leaves the stored state as it was.
                        SaveConfig(ctx, _userParaType, true);
                        foreach (LogInfo logInfo in logInfos)
                        {
                            // Each message has its own try, so one failed resend is logged with
                            // its content and the loop goes on with the rest.
                            try
                            {
                                msgService.RepeatSendMessage(ctx, logInfo);
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("ThirdPlatformMsgResendService  ResendMessage ", string.Format("error:{0}  msg:{1}", ex.Message, logInfo.MsgContent), ex);
                            }
                        }
                        // The flag is cleared only after every message has been attempted.
                        SaveConfig(ctx, _userParaType, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ThirdPlatformMsgResendService  ResendMessage ", "error：" + ex.Message, ex);
                // This also writes a cleared flag when the failure happened before the flag was
                // ever set.
                SaveConfig(ctx, _userParaType, false);
            }
        }
        #endregion

        #region 查询需补发的消息日志
        /// <summary>
        /// 获取需要补发的消息日志
        /// </summary>
        public List<LogInfo> GetNeedRepeatLogInfos(Context ctx)
        {
            // Selects failed headers and entries whose result code is -1, whose message time is on
            // or after {0}, whose source is not '1001', and whose entry has fewer than 3 rows in
            // the resend log. An entry with no resend rows gets a null count and is kept. Because
            // the WHERE clause tests entry columns, only rows that have an entry reach the reader.
            string sql = "SELECT TMSIML.FID FID,TMSIML.FMSGTIME FMSGTIME,TMSIML.FMSGTYPE FMSGTYPE,TMSIML.FISSUCCESS FISSUCCESS,TMSIML.FSENDUSERID FSENDUSERID,TMSIML.FTIMESTAMP FTIMESTAMP,TMSIML.FNONCE FNONCE,TMSIML.FMSGTITLE FMSGTITLE,TMSIML.FMSGCONTENT FMSGCONTENT,TMSIML.FPICURL FPICURL,TMSIML.FURL FURL,TMSIML.FSUBTITLE FSUBTITLE,TMSIML.FBIZID FBIZID,TMSIML.FMSGSOURCE FMSGSOURCE,\r\n"
                + "TMSIMLE.FENTRYID FENTRYID,TMSIMLE.FPLATFORMTYPE FPLATFORMTYPE,TMSIMLE.FEID FEID,TMSIMLE.FMSGID FMSGID,TMSIMLE.FRESULTMSG FRESULTMSG,TMSIMLE.FRESULTCODE FRESULTCODE,TMSIMLE.FINVALIDUSER FINVALIDUSER,TMSIMLE.FISSUCCESS FENTRYISSUCCESS,\r\n"
                + "TMSIMLSE.FDETAILID FDETAILID,TMSIMLSE.FUSERID FUSERID,TMSIMLSE.FOPENID FOPENID,TMSIMLSE.FISSUCCESS FDETAILISSUCCESS\r\n"
                + "FROM T_MOB_STDINTMSGLOG TMSIML\r\n"
                + "LEFT JOIN T_MOB_STDINTMSGLOGENTRY TMSIMLE ON TMSIML.FID = TMSIMLE.FID\r\n"
                + "LEFT JOIN T_MOB_STDINTMSGLOGSUBENTRY TMSIMLSE ON TMSIMLE.FENTRYID = TMSIMLSE.FENTRYID \r\n"
                + "LEFT JOIN (SELECT FENTRYID,COUNT(1) FCNT FROM T_MOB_STDINTMSGRSNDLOG TMSIMRL GROUP BY FENTRYID)TMSIMRLGB ON TMSIMLE.FENTRYID = TMSIMRLGB.FENTRYID\r\n"
                + "WHERE TMSIML.FISSUCCESS != 1\r\n"
                + "AND TMSIMLE.FISSUCCESS !=1\r\n"
                + "AND TMSIML.FMSGTIME >= to_date('{0}' , 'yyyy-mm-dd hh24:mi:ss') \r\n"
                + "AND (TMSIMRLGB.FCNT IS NULL OR TMSIMRLGB.FCNT < 3)\r\n"
                + "AND TMSIMLE.FRESULTCODE=-1\r\n"
                + "AND TMSIML.FMSGSOURCE != '1001';";
            // The configured limit is a number of days to look back.
            MobileStandardsIntegrationConfig config = ServiceFactory.GetService<IThirdPartySystemService>(ctx).GetMobileStandardsIntegrationConfig(ctx);
            int timeLimit = config.ResendLightAppMsgTimeLimit;
            // Goes back timeLimit days and truncates to midnight. For example, a limit of 3 and a
            // system time of day 10 at 15:20 gives day 7 at 00:00.
            DateTime startDate = new TimeService().GetSystemDateTime(ctx).AddDays(-timeLimit).Date;
            // The 24-hour .NET pattern matches the 'yyyy-mm-dd hh24:mi:ss' mask in to_date.
            sql = string.Format(sql, startDate.ToString("yyyy-MM-dd HH:mm:ss"));
            List<LogInfo> logInfos = new List<LogInfo>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    // The flat rows are folded into a tree keyed by FID, then by FENTRYID. A new
                    // FID creates a header that carries this row's entry and any receiver. A known FID
                    // with a new entry adds that entry with its receiver, and a known entry only
                    // gains another receiver. Row order does not matter, because each lookup
                    // searches the whole list.
                    if (logInfos.Exists(x => x.Id == Convert.ToInt64(reader["FID"])))
                    {
                        // Both lookups scan the list. The cost per row therefore grows with the
                        // number of headers already collected.
                        LogInfo logInfo = logInfos.FirstOrDefault(x => x.Id == Convert.ToInt64(reader["FID"]));
                        if (logInfo != null)
                        {
                            if (logInfo.LogInfoEntries == null)
                            {
                                logInfo.LogInfoEntries = new List<LogInfoEntry>();
                            }
                            if (logInfo.LogInfoEntries.Exists(x => x.EntryId == Convert.ToInt64(reader["FENTRYID"])))
                            {
                                LogInfoEntry entry = logInfo.LogInfoEntries.FirstOrDefault(x => x.EntryId == Convert.ToInt64(reader["FENTRYID"]));
                                if (entry != null)
                                {
                                    if (entry.LogInfoEntryReceivers == null)
                                    {
                                        entry.LogInfoEntryReceivers = new List<LogInfoEntryReceiver>();
                                    }
                                    // A repeated row for an entry already held contributes only
                                    // its receiver columns.
                                    entry.LogInfoEntryReceivers.Add(MappingLogInfoEntryReceiverByDataReader(reader));
                                }
                            }
                            else
                            {
                                // A new entry under a known header brings the receiver from its
                                // row, if there is one.
                                logInfo.LogInfoEntries.Add(MappingLogInfoEntryByDataReader(reader));
                            }
                        }
                    }
                    else
                    {
                        // Returns null when FMSGTYPE does not parse. The row is then dropped, and
                        // since no header is stored, later rows with the same FID are parsed and
                        // dropped again.
                        LogInfo header = MappingLogInfoByDataReader(reader);
                        if (header != null)
                        {
                            logInfos.Add(header);
                        }
                    }
                }
                reader.Close();
            }
            return logInfos;
        }
        /// <summary>
        /// Builds a header from the current row, together with the first entry found in that row.
        /// </summary>
        private LogInfo MappingLogInfoByDataReader(IDataReader reader)
        {
            LogInfo logInfo = new LogInfo();
            logInfo.Id = Convert.ToInt64(reader["FID"]);
            logInfo.MsgTime = DBReaderUtils.GetDateTime(reader, "FMSGTIME");
            ThirdPlatformMsgType msgType;
            // Enum.TryParse accepts a member name or a numeric string. Any other text makes the
            // whole header unusable.
            if (!Enum.TryParse<ThirdPlatformMsgType>(DBReaderUtils.GetString(reader, "FMSGTYPE"), out msgType))
            {
                return null;
            }
            logInfo.MsgType = msgType;
            logInfo.MsgSource = reader["FMSGSOURCE"].ToString();
            // The raw column text is kept as is, unlike the entry and receiver flags, which are
            // turned into booleans by comparing with "1".
            logInfo.IsSuccess = reader["FISSUCCESS"].ToString();
            logInfo.FormUserId = DBReaderUtils.GetString(reader, "FSENDUSERID");
            // This value is later sent as the TaskTimeStamp option when to-do messages are resent.
            logInfo.Timestamp = Convert.ToInt64(reader["FTIMESTAMP"]);
            logInfo.Nonce = DBReaderUtils.GetString(reader, "FNONCE");
            logInfo.MsgTitle = DBReaderUtils.GetString(reader, "FMSGTITLE");
            logInfo.MsgContent = DBReaderUtils.GetString(reader, "FMSGCONTENT");
            logInfo.PicUrl = DBReaderUtils.GetString(reader, "FPICURL");
            logInfo.Url = DBReaderUtils.GetString(reader, "FURL");
            logInfo.SubTitle = DBReaderUtils.GetString(reader, "FSUBTITLE");
            logInfo.BizId = DBReaderUtils.GetString(reader, "FBIZID");
            // Each new header starts with the entry and any receiver taken from the same row.
            logInfo.LogInfoEntries = new List<LogInfoEntry>() { MappingLogInfoEntryByDataReader(reader) };
            return logInfo;
        }
        private LogInfoEntry MappingLogInfoEntryByDataReader(IDataReader reader)
        {
            // Maps the entry columns of the current row. Its IsSuccess is true only when
            // FENTRYISSUCCESS reads exactly "1".
            return new LogInfoEntry()
            {
                FId = Convert.ToInt64(reader["FID"]),
                EntryId = Convert.ToInt64(reader["FENTRYID"]),
                PlatformType = DBReaderUtils.GetString(reader, "FPLATFORMTYPE"),
                EId = DBReaderUtils.GetString(reader, "FEID"),
                IsSuccess = DBReaderUtils.GetString(reader, "FENTRYISSUCCESS") == "1",
                MsgId = DBReaderUtils.GetString(reader, "FMSGID"),
                ResultMsg = DBReaderUtils.GetString(reader, "FRESULTMSG"),
                ResultCode = DBReaderUtils.GetInt(reader, "FRESULTCODE"),
                InvalidUser = DBReaderUtils.GetString(reader, "FINVALIDUSER"),
                // An entry without receiver rows comes from the left join with null receiver columns
                // and starts with no receivers.
                LogInfoEntryReceivers = reader["FDETAILID"] is DBNull ? new List<LogInfoEntryReceiver>() : new List<LogInfoEntryReceiver>() { MappingLogInfoEntryReceiverByDataReader(reader) }
            };
        }
        /// <summary>
        /// Builds one receiver from the current row. The argument order is entry id, detail id,
        /// user id, open id and success flag.
        /// </summary>
        private LogInfoEntryReceiver MappingLogInfoEntryReceiverByDataReader(IDataReader reader)
        {
            return new LogInfoEntryReceiver(
                Convert.ToInt64(reader["FENTRYID"]),
                Convert.ToInt64(reader["FDETAILID"]),
                Convert.ToInt64(reader["FUSERID"]),
                DBReaderUtils.GetString(reader, "FOPENID"),
                DBReaderUtils.GetString(reader, "FDETAILISSUCCESS") == "1");
        }
        #endregion

        #region 重发待办
        /// <summary>
        /// 重发待办转已办失败的消息
        /// </summary>
        public ResultInfo ResendChangeTodoMessageByTimeLimit(Context ctx, int limit)
        {
            ResultInfo result = new ResultInfo();
            // The result starts as successful and is set to false on each path that refuses or
            // fails.
            result.Successful = true;
            try
            {
                if (GetEnableResendThirdMsg(ctx))
                {
                    // Same look-back rule as GetNeedRepeatLogInfos, but the day count comes from
                    // the caller's limit rather than the integration config.
                    DateTime startDate = ServiceFactory.GetTimeService(ctx).GetSystemDateTime(ctx).AddDays(-limit).Date;
                    // Adds message type '5' to the filters used above, but has no resend-count
                    // limit. It uses the TMSIML and TMSIMLE aliases of the log tables.
                    string whereSql = string.Format(" TMSIML.FMSGSOURCE != '1001' AND TMSIML.FMSGTYPE='5' AND TMSIML.FISSUCCESS != 1 AND TMSIMLE.FISSUCCESS != 1 AND TMSIMLE.FRESULTCODE=-1 AND TMSIML.FMSGTIME >= to_date('{0}' , 'yyyy-mm-dd hh24:mi:ss') ", startDate.ToString("yyyy-MM-dd HH:mm:ss"));
                    IThirdPlatformMsgService thirdPlatformMsgService = ServiceFactory.GetService<IThirdPlatformMsgService>(ctx);
                    List<LogInfo> logInfos = thirdPlatformMsgService.GetLogInfosByWhereSql(ctx, whereSql);
                    if (logInfos != null && logInfos.Count > 0)
                    {
                        // Set before queueing and cleared only in the completion callback, so the
                        // flag stays set while the background task runs. The caller gets a
                        // successful result as soon as the task is queued, not when it finishes.
                        SaveConfig(ctx, _userParaType, true);
                        // Runs before queueing, on the same list objects that the task then sends.
                        thirdPlatformMsgService.MappingChangeTodoRealReceiversLogInfo(ctx, logInfos);
                        MainWorker.QuequeTask(ctx, () =>
                        {
                            foreach (LogInfo logInfo in logInfos)
                            {
                                JSONObject option = new JSONObject();
                                // Each message is resent with ClearTaskRecord on and its own log
                                // timestamp as TaskTimeStamp.
                                option["ClearTaskRecord"] = true;
                                option["TaskTimeStamp"] = logInfo.Timestamp;
                                thirdPlatformMsgService.RepeatSendMessage(ctx, logInfo, option);
                            }
                        }, (AsynResult rel) =>
                        {
                            // The callback logs the outcome and clears the flag whether the task
                            // succeeded or failed.
                            if (rel.Success)
                            {
                                Logger.Info("BOS", "ResendChangeTodoMessageByTimeLimit  success\r\n");
                            }
                            else
                            {
                                Logger.Error("BOS", "ResendChangeTodoMessageByTimeLimit error\r\n", rel.Exception);
                            }
                            SaveConfig(ctx, _userParaType, false);
                        });
                    }
                    else
                    {
                        // When nothing matches, the result reports a failure with a localized
                        // text, and the flag is not touched.
                        result.Successful = false;
                        result.Message = ResManager.LoadKDString("当前时间范围不存在待办转已办失败的消息", "0151515155404000025183", SubSystemType.BOS, new object[0]);
                    }
                }
                else
                {
                    // Refused while another run holds a flag saved today.
                    result.Successful = false;
                    result.Message = ResManager.LoadKDString("标准集成消息日志补发消息正在执行中，请勿重复操作", "0151515155404000025184", SubSystemType.BOS, new object[0]);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ThirdPlatformMsgResendService.ResendChangeTodoMessageByTimeLimit ", "error：" + ex.Message, ex);
                result.Successful = false;
                result.Message = ex.Message;
                // Clears the flag even if the exception happened before it was set.
                SaveConfig(ctx, _userParaType, false);
            }
            return result;
        }
        /// <summary>
        /// 更新所选消息的待办状态
        /// </summary>
        public ResultInfo UpdateTaskMessageStatusBySelected(Context ctx, List<LogInfo> logInfos)
        {
            ResultInfo result = new ResultInfo();
            result.Successful = true;
            try
            {
                if (GetEnableResendThirdMsg(ctx))
                {
                    SaveConfig(ctx, _userParaType, true);
                    MainWorker.QuequeTask(ctx, () =>
                    {
                        IThirdPlatformMsgService thirdPlatformMsgService = ServiceFactory.GetService<IThirdPlatformMsgService>(ctx);
                        foreach (LogInfo logInfo in logInfos)
                        {
                            // Changes the caller's LogInfo objects in place to ChangeTodo before
                            // their receivers are mapped.
                            logInfo.MsgType = ThirdPlatformMsgType.ChangeTodo;
                            JSONObject option = new JSONObject();
                            option["ClearTaskRecord"] = true;
                            option["TaskTimeStamp"] = logInfo.Timestamp;
                            List<ThirdSysUserInfo> receivers = thirdPlatformMsgService.MappingRepeatSendMsgReceivers(logInfo);
                            // Passes "1001" as the last argument, the same source value that both
                            // log queries exclude.
                            thirdPlatformMsgService.UpdateTaskMessageStatusWithThirdSysUserInfo(ctx, logInfo.MsgSource, receivers, logInfo.BizId, option, "1001");
                        }
                    }, (AsynResult rel) =>
                    {
                        // Logs the outcome and then clears the flag, whether the task succeeded or
                        // failed.
                        if (rel.Success)
                        {
                            Logger.Info("BOS", "UpdateTaskMessageStatusBySelected  success\r\n");
                        }
                        else
                        {
                            Logger.Error("BOS", "UpdateTaskMessageStatusBySelected error\r\n", rel.Exception);
                        }
                        // Clearing in the callback keeps later runs blocked until the queued task
                        // completes.
                        SaveConfig(ctx, _userParaType, false);
                    });
                }
                else
                {
                    result.Successful = false;
                    result.Message = ResManager.LoadKDString("标准集成消息日志补发消息正在执行中，请勿重复操作", "0151515155404000025184", SubSystemType.BOS, new object[0]);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ThirdPlatformMsgResendService.UpdateTaskMessageStatusBySelected ", "error：" + ex.Message, ex);
                result.Successful = false;
                result.Message = ex.Message;
                SaveConfig(ctx, _userParaType, false);
            }
            return result;
        }
        #endregion

        /// <summary>
        /// 补发执行状态
        /// </summary>
        private sealed class ResendSendMsgConfig
        {
            /// <summary>
            /// True while a run is in progress.
            /// </summary>
            public bool isStarting { get; set; }
            /// <summary>
            /// Time of the last save. Only its date part is used when checking whether the flag has
            /// expired.
            /// </summary>
            public DateTime dt { get; set; }
        }
    }
}

using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.ThirdSystem;
using Kingdee.BOS.BusinessEntity.ThirdSystem.MessageLog;
using Kingdee.BOS.Contracts.Messages;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.QyWeiXin.AdvancedAPIs;
using Kingdee.BOS.QyWeiXin.Entities;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Kingdee.BOS.App.Core.Messages
{
    /// <summary>
    /// 第三方平台消息服务：组装消息，记录日志，交给第三方平台发送
    /// </summary>
    public class ThirdPlatformMsgService : IThirdPlatformMsgService
    {
        /// <summary>
        /// 发送文本卡片消息
        /// </summary>
        public void SendTextCardMessage(Context ctx, string appId, List<string> userIds, string title, string text, string url)
        {
            if (userIds == null || userIds.Count == 0)
            {
                return;
            }
            Article card = new Article() { Title = title, Description = text, Url = url };
            Send(appId, userIds, card);
        }

        /// <summary>
        /// 补发消息日志中发送失败的消息
        /// </summary>
        public void RepeatSendMessage(Context ctx, LogInfo logInfo)
        {
            RepeatSendMessage(ctx, logInfo, null);
        }

        public void RepeatSendMessage(Context ctx, LogInfo logInfo, JSONObject option)
        {
            if (logInfo == null || logInfo.LogInfoEntries == null)
            {
                return;
            }
            Article card = new Article() { Title = logInfo.MsgTitle, Description = logInfo.MsgContent, Url = logInfo.Url, PicUrl = logInfo.PicUrl };
            foreach (LogInfoEntry entry in logInfo.LogInfoEntries)
            {
                if (entry == null || entry.LogInfoEntryReceivers == null)
                {
                    continue;
                }
                List<string> openIds = entry.LogInfoEntryReceivers.Where(x => x != null && !x.IsSuccess).Select(x => x.OpenId).ToList();
                if (openIds.Count > 0)
                {
                    Send(entry.EId, openIds, card);
                }
            }
        }

        /// <summary>
        /// 按条件查询消息日志（表头、分录、接收人）
        /// </summary>
        public List<LogInfo> GetLogInfosByWhereSql(Context ctx, string whereSql)
        {
            string sql = "SELECT TMSIML.FID FID,TMSIML.FMSGTIME FMSGTIME,TMSIML.FMSGTYPE FMSGTYPE,TMSIML.FISSUCCESS FISSUCCESS,TMSIML.FSENDUSERID FSENDUSERID,TMSIML.FTIMESTAMP FTIMESTAMP,TMSIML.FNONCE FNONCE,TMSIML.FMSGTITLE FMSGTITLE,TMSIML.FMSGCONTENT FMSGCONTENT,TMSIML.FPICURL FPICURL,TMSIML.FURL FURL,TMSIML.FSUBTITLE FSUBTITLE,TMSIML.FBIZID FBIZID,TMSIML.FMSGSOURCE FMSGSOURCE,\r\n"
                + "TMSIMLE.FENTRYID FENTRYID,TMSIMLE.FPLATFORMTYPE FPLATFORMTYPE,TMSIMLE.FEID FEID,TMSIMLE.FMSGID FMSGID,TMSIMLE.FRESULTMSG FRESULTMSG,TMSIMLE.FRESULTCODE FRESULTCODE,TMSIMLE.FINVALIDUSER FINVALIDUSER,TMSIMLE.FISSUCCESS FENTRYISSUCCESS,\r\n"
                + "TMSIMLSE.FDETAILID FDETAILID,TMSIMLSE.FUSERID FUSERID,TMSIMLSE.FOPENID FOPENID,TMSIMLSE.FISSUCCESS FDETAILISSUCCESS\r\n"
                + "FROM T_MOB_STDINTMSGLOG TMSIML\r\n"
                + "INNER JOIN T_MOB_STDINTMSGLOGENTRY TMSIMLE ON TMSIML.FID = TMSIMLE.FID\r\n"
                + "INNER JOIN T_MOB_STDINTMSGLOGSUBENTRY TMSIMLSE ON TMSIMLE.FENTRYID = TMSIMLSE.FENTRYID\r\n"
                + "WHERE " + whereSql;
            Dictionary<long, LogInfo> logInfos = new Dictionary<long, LogInfo>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    long id = Convert.ToInt64(reader["FID"]);
                    LogInfo logInfo;
                    if (!logInfos.TryGetValue(id, out logInfo))
                    {
                        ThirdPlatformMsgType msgType;
                        Enum.TryParse<ThirdPlatformMsgType>(DBReaderUtils.GetString(reader, "FMSGTYPE"), out msgType);
                        logInfo = new LogInfo()
                        {
                            Id = id,
                            MsgTime = DBReaderUtils.GetDateTime(reader, "FMSGTIME"),
                            MsgType = msgType,
                            MsgSource = Convert.ToString(reader["FMSGSOURCE"]),
                            IsSuccess = Convert.ToString(reader["FISSUCCESS"]),
                            FormUserId = DBReaderUtils.GetString(reader, "FSENDUSERID"),
                            Timestamp = Convert.ToInt64(reader["FTIMESTAMP"]),
                            Nonce = DBReaderUtils.GetString(reader, "FNONCE"),
                            MsgTitle = DBReaderUtils.GetString(reader, "FMSGTITLE"),
                            MsgContent = DBReaderUtils.GetString(reader, "FMSGCONTENT"),
                            PicUrl = DBReaderUtils.GetString(reader, "FPICURL"),
                            Url = DBReaderUtils.GetString(reader, "FURL"),
                            SubTitle = DBReaderUtils.GetString(reader, "FSUBTITLE"),
                            BizId = DBReaderUtils.GetString(reader, "FBIZID"),
                            LogInfoEntries = new List<LogInfoEntry>()
                        };
                        logInfos.Add(id, logInfo);
                    }
                    long entryId = Convert.ToInt64(reader["FENTRYID"]);
                    LogInfoEntry entry = logInfo.LogInfoEntries.FirstOrDefault(x => x.EntryId == entryId);
                    if (entry == null)
                    {
                        entry = new LogInfoEntry()
                        {
                            FId = id,
                            EntryId = entryId,
                            PlatformType = DBReaderUtils.GetString(reader, "FPLATFORMTYPE"),
                            EId = DBReaderUtils.GetString(reader, "FEID"),
                            IsSuccess = DBReaderUtils.GetString(reader, "FENTRYISSUCCESS") == "1",
                            MsgId = DBReaderUtils.GetString(reader, "FMSGID"),
                            ResultMsg = DBReaderUtils.GetString(reader, "FRESULTMSG"),
                            ResultCode = DBReaderUtils.GetInt(reader, "FRESULTCODE"),
                            InvalidUser = DBReaderUtils.GetString(reader, "FINVALIDUSER"),
                            LogInfoEntryReceivers = new List<LogInfoEntryReceiver>()
                        };
                        logInfo.LogInfoEntries.Add(entry);
                    }
                    entry.LogInfoEntryReceivers.Add(new LogInfoEntryReceiver(entryId, Convert.ToInt64(reader["FDETAILID"]), Convert.ToInt64(reader["FUSERID"]),
                        DBReaderUtils.GetString(reader, "FOPENID"), DBReaderUtils.GetString(reader, "FDETAILISSUCCESS") == "1"));
                }
                reader.Close();
            }
            return logInfos.Values.ToList();
        }

        /// <summary>
        /// 待办转已办只发给未成功的接收人
        /// </summary>
        public void MappingChangeTodoRealReceiversLogInfo(Context ctx, List<LogInfo> logInfos)
        {
            foreach (LogInfo logInfo in logInfos)
            {
                if (logInfo.LogInfoEntries == null)
                {
                    continue;
                }
                foreach (LogInfoEntry entry in logInfo.LogInfoEntries)
                {
                    if (entry.LogInfoEntryReceivers != null)
                    {
                        entry.LogInfoEntryReceivers = entry.LogInfoEntryReceivers.Where(x => !x.IsSuccess).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// 补发消息的接收人
        /// </summary>
        public List<ThirdSysUserInfo> MappingRepeatSendMsgReceivers(LogInfo logInfo)
        {
            List<ThirdSysUserInfo> receivers = new List<ThirdSysUserInfo>();
            if (logInfo == null || logInfo.LogInfoEntries == null)
            {
                return receivers;
            }
            foreach (LogInfoEntry entry in logInfo.LogInfoEntries)
            {
                if (entry.LogInfoEntryReceivers == null)
                {
                    continue;
                }
                foreach (LogInfoEntryReceiver receiver in entry.LogInfoEntryReceivers.Where(x => !x.IsSuccess))
                {
                    receivers.Add(new ThirdSysUserInfo() { userId = receiver.UserId, openId = receiver.OpenId, eid = entry.EId, entryrole = entry.PlatformType });
                }
            }
            return receivers;
        }

        /// <summary>
        /// 更新第三方平台待办状态
        /// </summary>
        public void UpdateTaskMessageStatusWithThirdSysUserInfo(Context ctx, string msgSource, List<ThirdSysUserInfo> receivers, string bizId, JSONObject option, string source)
        {
            if (receivers == null || receivers.Count == 0)
            {
                return;
            }
            // No to-do interface of the platforms is reachable from here: the request is only logged.
            Logger.Error("BOS", string.Format("ThirdPlatformMsgService update task status not sent source:{0} bizId:{1} receivers:{2}", msgSource, bizId, string.Join("|", receivers.Select(x => x.openId))));
        }

        private bool Send(string appId, List<string> userIds, Article card)
        {
            string users = string.Join("|", userIds);
            Logger.Info("BOS", string.Format("ThirdPlatformMsgService send appId:{0} users:{1} title:{2} url:{3}", appId, users, card.Title, card.Url), true);
            MassResult result = Mass.SendNews(string.Empty, users, "", "", appId, new List<Article>() { card }, 0);
            if (result == null || result.errcode != 0)
            {
                Logger.Error("BOS", string.Format("ThirdPlatformMsgService send failed appId:{0} users:{1} error:{2}", appId, users, result == null ? string.Empty : result.errmsg));
                return false;
            }
            return true;
        }
    }
}

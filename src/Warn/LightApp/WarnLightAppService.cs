/*
 * Reads and updates per-user warning summaries and light-app messages kept in the T_BAS_WARN*
 * tables, and turns them into display models and outgoing push messages. Summary listing takes the
 * highest summary id per light-app setting for a user, then expands those ids into SummaryMessage
 * entries whose content WarnUtils renders from stored JSON. The group-message readers first
 * resolve a light-app setting id and load its display fields through WarnAppSettingService. They
 * then stream joined rows into a dictionary of MessageGroup keyed by message-summary id, build one
 * detail per row with CreateWarnAppMessageDetial, and finish with SetGroupMessageContent.
 * Processing and reminders both start from user-message ids: processing hands inside messages to
 * WarnMessageProcessor with solution metadata, while reminders collect localized content and push
 * it to recipients through SendXTMessage.
 */
namespace Kingdee.BOS.App.Core.Warn.LightApp
{
    using Kingdee.BOS;
    using Kingdee.BOS.App.Core.Warn.Formatter;
    using Kingdee.BOS.App.Core.Warn.LightApp.Build;
    using Kingdee.BOS.App.Data;
    using Kingdee.BOS.BusinessEntity;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Contracts.Warn;
    using Kingdee.BOS.Core;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Core.Metadata.FieldElement;
    using Kingdee.BOS.Core.Warn;
    using Kingdee.BOS.Core.Warn.LlightApp;
    using Kingdee.BOS.JSON;
    using Kingdee.BOS.Log;
    using Kingdee.BOS.Msg;
    using Kingdee.BOS.Orm.DataEntity;
    using Kingdee.BOS.Resource;
    using Kingdee.BOS.Util;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;
    
    /// <summary>
    /// Has no fields; every method works only from its arguments and from the database reached
    /// through ctx, creating helper services locally when it needs them.
    /// </summary>
    public class WarnLightAppService : IWarnLightAppService
    {
        /// <summary>
        /// Runs two queries. The first picks, for each light-app setting the user has not disabled,
        /// the highest FSUMMARYID in T_BAS_WARNUSERSUMMARY. The second loads those summaries with
        /// their localized title, warn level and the user's read status. Example: user rows
        /// (setting 5, summary 10), (5, 12) and (7, 3) give ids 12 and 3. If setting 7 has an
        /// FISENABLE '0' row for this user, only 12 remains. When nothing is found, an empty
        /// collection is returned.
        /// </summary>
        public SummaryMessageCollection GetUserSummaryMessage(Context ctx, long userId)
        {
            SummaryMessageCollection messageCollection = new SummaryMessageCollection();
            string sql;
            sql = @"SELECT U.FLAPPSETID, MAX(U.FSUMMARYID) FSUMMARYID
 FROM T_BAS_WARNUSERSUMMARY u
 WHERE U.FUSERID =@FUSERID AND NOT EXISTS (SELECT FLAPPSETID FROM T_BAS_WARNAPPUSERSETSTATUS WHERE FUSERID=@FUSERID AND FISENABLE = '0'  AND FLAPPSETID = U.FLAPPSETID)
GROUP BY U.FLAPPSETID ";
            List<long> lightAppSummryIds = new List<long>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FUSERID", KDDbType.Int64, userId)))
            {
                while (reader.Read())
                {
                    lightAppSummryIds.Add(long.Parse(reader["FSUMMARYID"].ToString()));
                }
            }
            // Returning here keeps an empty id list away from the table-valued parameter and the
            // second query.
            if (lightAppSummryIds.Count < 1)
            {
                return messageCollection;
            }
            // Default locale id, used when the context has no user locale. It picks the
            // T_BAS_WARNAPPSETTING_L row that supplies the title, so a setting with no row for
            // this locale drops out of the inner join below.
            int lcid = 2052;
            if (ctx.UserLocale != null)
            {
                lcid = ctx.UserLocale.LCID;
            }
            // GetSqlWithCardinality produces a subquery over the @IDS table parameter, sized by
            // the distinct id count. The statement correlates it through b.FID, so the summaries
            // are filtered by the ids collected above.
            string lightAppSummryIdSqlCd = StringUtils.GetSqlWithCardinality(lightAppSummryIds.Distinct<long>().Count<long>(), "@IDS", 1, false);
            sql = @"SELECT US.FENTRYID,SU.FWARNSOLUTIONID,SU.FLAPPSETID,SU.FCONTENT,SU.FRESULTKEYVALUE,SEL.FTITLE,WS.FWARNLEVEL,US.FEDITSTATUS
FROM T_BAS_WARNLIGHTAPPSUMMARY SU
INNER JOIN T_BAS_WARNAPPSETTING SE ON SE.FID = SU.FLAPPSETID
INNER JOIN T_BAS_WARNAPPSETTING_L SEL ON SEL.FID = SE.FID  AND FLOCALEID=@FLOCALEID
INNER JOIN T_BAS_WARNUSERSUMMARY US ON US.FSUMMARYID = SU.FID AND US.FUSERID=@FUSERID
INNER JOIN T_BAS_WARNSOLUTION WS ON WS.FID = SU.FWARNSOLUTIONID
where EXISTS (" + lightAppSummryIdSqlCd + " WHERE b.FID=SU.FID)";
            List<SqlParam> paramList = new List<SqlParam> {
                new SqlParam("@FLOCALEID", KDDbType.Int32, lcid),
                new SqlParam("@FUSERID", KDDbType.Int64, userId),
                new SqlParam("@IDS", KDDbType.udt_inttable, lightAppSummryIds.ToArray())
             };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    string resultSet = reader["FRESULTKEYVALUE"].ToString();
                    JSONObject jsonObject;
                    // An empty or whitespace FRESULTKEYVALUE becomes an empty JSON object, so
                    // placeholders in the content are resolved against no values instead of
                    // reaching JSONObject.Parse.
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(resultSet))
                    {
                        jsonObject = new JSONObject();
                    }
                    else
                    {
                        jsonObject = JSONObject.Parse(resultSet);
                    }
                    // Every line-break form becomes <br/>. The two-character pairs are replaced
                    // before the single characters, so "a\r\nb" yields "a<br/>b" rather than two
                    // tags.
                    string content = WarnUtils.GetContentText(reader["FCONTENT"].ToString(), jsonObject).Replace("\r\n", "<br/>").Replace("\n\r", "<br/>").Replace("\r", "<br/>").Replace("\n", "<br/>");
                    // The structured lines are built from the raw FCONTENT and the same JSON, not
                    // from the <br/> text above.
                    List<MemssageContentLine> ContentLines = WarnUtils.GetCotentLine(reader["FCONTENT"].ToString(), jsonObject);
                    int settingId = int.Parse(reader["FLAPPSETID"].ToString());
                    string sid = reader["FWARNSOLUTIONID"].ToString();
                    string title = reader["FTITLE"].ToString();
                    long summryId = long.Parse(reader["FENTRYID"].ToString());
                    int level = int.Parse(reader["FWARNLEVEL"].ToString());
                    int readStatus = int.Parse(reader["FEDITSTATUS"].ToString());
                    // DateTime is the moment of this call, not a stored time. FontColor and
                    // WarnLevle both come from the solution's FWARNLEVEL. Status carries
                    // FEDITSTATUS, which SetUserSummaryMessageRead sets to 1.
                    messageCollection.Add(new SummaryMessage
                    {
                        Content = content,
                        SettingAppId = settingId,
                        WarnSolutionId = sid,
                        Title = title,
                        DateTime = DateTime.Now,
                        SummryMessageId = summryId,
                        Status = readStatus,
                        FontColor = WarnUtils.GetLevleMessageColorRGBString(level),
                        WarnLevle = level,
                        ContentLines = ContentLines
                    });
                }
            }
            return messageCollection;
        }
        
        /// <summary>
        /// Returns the groups of one T_BAS_WARNAPPMSGSUMMARY row, restricted to messages delivered
        /// to userId. The result is empty when that row is missing or its setting id is 0. The
        /// query filters on a single FMSGSUMMARYID, so the dictionary holds at most one group.
        /// Unlike the per-entry readers, the group field name comes from FGRFIELDNAME on the
        /// summary row.
        /// </summary>
        public List<MessageGroup> GetUserWarnAppMessageByGroupId(Context ctx, long groupId, long userId)
        {
            // The display fields of this setting decide which JSON values each detail shows, so
            // they are loaded before any row is read.
            int lightAppSettingId = this.GetAppMsgSummaryLightAppSettingId(ctx, groupId);
            if (lightAppSettingId == 0) return new List<MessageGroup>();
            WarnAppSettingService appSettingService = new WarnAppSettingService();
            List<WarnNameVariableField> settingVariableField = appSettingService.GetLightAppSettingVariableFields(ctx, lightAppSettingId);
            List<LightAppDisplayField> displayFields = appSettingService.GetWarnLightAppDisplayFields(ctx, lightAppSettingId, settingVariableField);
            // The inner join with T_BAS_WARNUSERMESSAGE keeps only rows for @FUSERID. Through the
            // left join, a setting with several detail rows returns each message once per detail
            // row.
            string sql = @"select R.FID FMESSGID,R.FUSERID
,G.FMSGSUMMARYID,S.FGROUPVALUE,S.FGROUPDISPLAY,S.FGROUPFORMID,S.FGRFIELDNAME,S.FSUMVALUENAME,FSUMVALUE,M.FLAPPSETID,M.FRESULTKEYVALUE
,SD.FGROUPFIELD,SD.FSUMFIELD
 from T_BAS_WARNLIGHTAPPMSGGROUP G 
 INNER JOIN T_BAS_WARNAPPMSGSUMMARY S ON S.FID = G.FMSGSUMMARYID
 INNER JOIN T_BAS_WARNLIGHTAPPMSG M ON M.FMSGID = G.FMSGID
INNER JOIN T_BAS_WARNUSERMESSAGE  R ON R.FLAPPMSGID = M.FMSGID AND R.FUSERID =@FUSERID
LEFT JOIN T_BAS_WARNAPPSETTINGDETIAL SD ON SD.FLAPPSETID = S.FLAPPSETID 
where G.FMSGSUMMARYID=@FMSGSUMMARYID
order by G.FMSGSUMMARYID";
            List<SqlParam> paramList = new List<SqlParam>()
            {
                new SqlParam("@FMSGSUMMARYID",KDDbType.Int64,groupId),
                new SqlParam("@FUSERID",KDDbType.Int64,userId)
            };
            Dictionary<long, MessageGroup> msgGoups = new Dictionary<long, MessageGroup>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    long groupIdCd = long.Parse(reader["FMSGSUMMARYID"].ToString());
                    long msgId = long.Parse(reader["FMESSGID"].ToString());
                    string groupFieldName = reader["FGRFIELDNAME"].ToString();
                    string resultSet = reader["FRESULTKEYVALUE"].ToString();
                    MessageGroup msgGoup = null;
                    // Only the first row of a group fills its header; later rows of the same group
                    // only add details. The header columns come from the same summary row, so they
                    // are identical on every row of the group.
                    if (!msgGoups.ContainsKey(groupIdCd))
                    {
                        msgGoup = new MessageGroup();
                        string groupValue = reader["FGROUPVALUE"].ToString();
                        string groupDispaly = reader["FGROUPDISPLAY"].ToString();
                        string sumValue = reader["FSUMVALUE"].ToString();
                        string groupFromID = reader["FGROUPFORMID"].ToString();
                        string sumValueName = reader["FSUMVALUENAME"].ToString();
                        // When no display text was stored, the raw group value is shown instead.
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(groupDispaly))
                        {
                            groupDispaly = groupValue;
                        }
                        msgGoup.GroupDisplay = groupDispaly;
                        msgGoup.GroupValue = groupValue;
                        msgGoup.SummaryValue = sumValue;
                        msgGoup.GroupFormId = groupFromID;
                        msgGoup.GroupFieldName = groupFieldName;
                        msgGoup.GroupId = groupIdCd;
                        msgGoup.GroupSummaryName = sumValueName;
                        msgGoups[groupIdCd] = msgGoup;
                    }
                    else
                    {
                        msgGoup = msgGoups[groupIdCd];
                    }
                    // Each joined row is one user message, and its FRESULTKEYVALUE JSON becomes
                    // one detail under the group.
                    WarnAppMessageDetial messageDetial = this.CreateWarnAppMessageDetial(ctx, displayFields, msgId, resultSet);
                    msgGoup.MessageDetialCollection.Add(messageDetial);
                }
                // Runs after the reader loop, so each group already holds all of its details when
                // titles, title fields and the column count are set.
                this.SetGroupMessageContent(ctx, msgGoups, displayFields);
                List<MessageGroup> messageGroups = msgGoups.Select<KeyValuePair<long, MessageGroup>, MessageGroup>(delegate (KeyValuePair<long, MessageGroup> c) {
                    return c.Value;
                }).ToList<MessageGroup>();
                return messageGroups;
            }
        }

        /// <summary>
        /// Marks one user-summary entry as read by setting FEDITSTATUS to 1, the value
        /// GetUserSummaryMessage reports as Status. The result is always Successful = true because
        /// the affected row count is not inspected, so an id that matches no row also reports
        /// success.
        /// </summary>
        public ResultInfo SetUserSummaryMessageRead(Context ctx, long userSummryId)
        {
            string sql = @"UPDATE T_BAS_WARNUSERSUMMARY SET FEDITSTATUS=1 WHERE FENTRYID=@FENTRYID ";
            List<SqlParam> paramList = new List<SqlParam>
            {
                new SqlParam("@FENTRYID", KDDbType.Int32, userSummryId)
            };
            DBUtils.Execute(ctx, sql, paramList);
            return new ResultInfo
            {
                Successful = true
            };
        }

        /// <summary>
        /// Builds the grouped view for one user-summary entry. A setting id of 0 means the entry
        /// does not exist and yields an empty WarnAppMessage. Rows are ordered by S.FID, so rows of
        /// one message summary arrive together. The group field name comes from FGROUPFIELD of the
        /// setting detail via the left join. A non-blank value switches the result to display model
        /// 1.
        /// </summary>
        public WarnAppMessage GetUserWarnAppGroupMessage(Context ctx, long userSummryId)
        {
            int lightAppSettingId = this.GetUserSummryLightAppSettingId(ctx, userSummryId);
            if (lightAppSettingId == 0) return new WarnAppMessage();

            WarnAppSettingService appSettingService = new WarnAppSettingService();
            List<WarnNameVariableField> settingVariableField = appSettingService.GetLightAppSettingVariableFields(ctx, lightAppSettingId);
            List<LightAppDisplayField> displayFields = appSettingService.GetWarnLightAppDisplayFields(ctx, lightAppSettingId, settingVariableField);

            // The chain runs from the entry to its summaries, groups, messages and finally the
            // user messages. R.FUSERID must equal the entry's user, so messages under the same
            // summary that were sent to other users are excluded.
            string sql = @"SELECT R.FID FMESSGID,R.FUSERID,S.FSUMMARYID
,G.FMSGSUMMARYID,S.FGROUPVALUE,S.FGROUPFORMID,S.FGROUPDISPLAY,S.FSUMVALUENAME,FSUMVALUE,M.FLAPPSETID,M.FRESULTKEYVALUE
,SD.FGROUPFIELD,SD.FSUMFIELD
FROM T_BAS_WARNUSERSUMMARY US
INNER JOIN T_BAS_WARNAPPMSGSUMMARY S ON S.FSUMMARYID = US.FSUMMARYID 
INNER JOIN T_BAS_WARNLIGHTAPPMSGGROUP G ON G.FMSGSUMMARYID = S.FID 
INNER JOIN T_BAS_WARNLIGHTAPPMSG M ON M.FMSGID = G.FMSGID
INNER JOIN T_BAS_WARNUSERMESSAGE  R ON R.FLAPPMSGID = M.FMSGID AND R.FUSERID =US.FUSERID
LEFT JOIN T_BAS_WARNAPPSETTINGDETIAL SD ON SD.FLAPPSETID = S.FLAPPSETID 
 WHERE US.FENTRYID=@FENTRYID
 ORDER BY S.FID ";
            List<SqlParam> paramList = new List<SqlParam>
            {
                new SqlParam("@FENTRYID",KDDbType.Int64,userSummryId)
            };
            // Becomes true at the first group whose group field name is non-blank and stays true
            // for every later row. It selects DispalyModel and also stops detail creation from
            // that row on.
            bool excuteGroup = false;
            Dictionary<long, MessageGroup> msgGoups = new Dictionary<long, MessageGroup>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    long groupId = long.Parse(reader["FMSGSUMMARYID"].ToString());
                    long msgId = long.Parse(reader["FMESSGID"].ToString());

                    string resultSet = reader["FRESULTKEYVALUE"].ToString();
                    MessageGroup msgGoup = null;
                    if (!msgGoups.ContainsKey(groupId))
                    {
                        msgGoup = new MessageGroup();
                        string groupValue = reader["FGROUPVALUE"].ToString();
                        string groupFieldName = reader["FGROUPFIELD"].ToString();
                        string groupDispaly = reader["FGROUPDISPLAY"].ToString();
                        string sumValue = reader["FSUMVALUE"].ToString();
                        string groupFromID = reader["FGROUPFORMID"].ToString();
                        string sumValueName = reader["FSUMVALUENAME"].ToString();
                        // Same display fallback as in GetUserWarnAppMessageByGroupId.
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(groupDispaly))
                        {
                            groupDispaly = groupValue;
                        }
                        msgGoup.GroupDisplay = groupDispaly;
                        msgGoup.GroupValue = groupValue;
                        msgGoup.SummaryValue = sumValue;
                        msgGoup.GroupFormId = groupFromID;
                        msgGoup.GroupId = groupId;

                        msgGoup.GroupSummaryName = sumValueName;
                        msgGoup.GroupFieldName = groupFieldName;
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(groupFieldName))
                        {
                            excuteGroup = true;
                        }
                        msgGoups[groupId] = msgGoup;
                    }
                    else
                    {
                        msgGoup = msgGoups[groupId];
                    }
                    // From the row that turned grouping on, rows only register group headers.
                    // Details already added to groups read earlier stay in place.
                    if (excuteGroup) continue;
                    WarnAppMessageDetial messageDetial = this.CreateWarnAppMessageDetial(ctx, displayFields, msgId, resultSet);
                    msgGoup.MessageDetialCollection.Add(messageDetial);
                }
                this.SetGroupMessageContent(ctx, msgGoups, displayFields);
                // DispalyModel is 1 when grouping was detected and 2 otherwise. SettingId is the
                // constant 1, not the light-app setting id read above.
                WarnAppMessage appMessage = new WarnAppMessage
                {
                    MessageId = userSummryId,
                    DispalyModel = (excuteGroup ? 1 : 2),
                    SettingId = 1,
                    MessageGroup = msgGoups.Select<KeyValuePair<long, MessageGroup>, MessageGroup>(delegate (KeyValuePair<long, MessageGroup> c) {
                        return c.Value;
                    }).ToList<MessageGroup>()
                };
                return appMessage;
            }
        }

        /// <summary>
        /// Returns FLAPPSETID of one T_BAS_WARNAPPMSGSUMMARY row, or 0 when the row does not exist.
        /// If several rows matched, the last one read wins. A null FLAPPSETID reads as an empty
        /// string, which int.Parse cannot parse.
        /// </summary>
        protected int GetAppMsgSummaryLightAppSettingId(Context ctx, long groupid)
        {
            string sql = "SELECT FLAPPSETID FROM T_BAS_WARNAPPMSGSUMMARY WHERE FID =@FID";
            List<SqlParam> paramList = new List<SqlParam>
            {
                new SqlParam("@FID",KDDbType.Int64,groupid)
            };
            int settingId = 0;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    settingId = int.Parse(reader["FLAPPSETID"].ToString());
                }
            }
            return settingId;
        }

        /// <summary>
        /// Uses the same query and flow as GetUserWarnAppGroupMessage, with two differences.
        /// Grouping turns on when a group's stored FGROUPVALUE is non-blank, and every row adds its
        /// detail whatever the flag says. GroupFieldName is not assigned here, and
        /// SetGroupMessageContent builds group titles only for a non-blank field name.
        /// </summary>
        public WarnAppMessage GetUserWarnAppMessage(Context ctx, long userSummryId)
        {
            int lightAppSettingId = this.GetUserSummryLightAppSettingId(ctx, userSummryId);
            if (lightAppSettingId == 0)
                return new WarnAppMessage();

            WarnAppSettingService appSettingService = new WarnAppSettingService();
            List<WarnNameVariableField> settingVariableField = appSettingService.GetLightAppSettingVariableFields(ctx, lightAppSettingId);
            List<LightAppDisplayField> displayFields = appSettingService.GetWarnLightAppDisplayFields(ctx, lightAppSettingId, settingVariableField);

            string sql = @"SELECT R.FID FMESSGID,R.FUSERID,S.FSUMMARYID
,G.FMSGSUMMARYID,S.FGROUPVALUE,S.FGROUPFORMID,S.FGROUPDISPLAY,S.FSUMVALUENAME,FSUMVALUE,M.FLAPPSETID,M.FRESULTKEYVALUE
,SD.FGROUPFIELD,SD.FSUMFIELD
FROM T_BAS_WARNUSERSUMMARY US
INNER JOIN T_BAS_WARNAPPMSGSUMMARY S ON S.FSUMMARYID = US.FSUMMARYID 
INNER JOIN T_BAS_WARNLIGHTAPPMSGGROUP G ON G.FMSGSUMMARYID = S.FID 
INNER JOIN T_BAS_WARNLIGHTAPPMSG M ON M.FMSGID = G.FMSGID
INNER JOIN T_BAS_WARNUSERMESSAGE  R ON R.FLAPPMSGID = M.FMSGID AND R.FUSERID =US.FUSERID
LEFT JOIN T_BAS_WARNAPPSETTINGDETIAL SD ON SD.FLAPPSETID = S.FLAPPSETID 
 WHERE US.FENTRYID=@FENTRYID
 ORDER BY S.FID ";
            List<SqlParam> paramList = new List<SqlParam>
            {
                new SqlParam("@FENTRYID",KDDbType.Int64,userSummryId)
            };
            bool excuteGroup = false;
            Dictionary<long, MessageGroup> msgGoups = new Dictionary<long, MessageGroup>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    long groupId = long.Parse(reader["FMSGSUMMARYID"].ToString());
                    long msgId = long.Parse(reader["FMESSGID"].ToString());

                    string resultSet = reader["FRESULTKEYVALUE"].ToString();
                    MessageGroup msgGoup = null;
                    if (!msgGoups.ContainsKey(groupId))
                    {
                        msgGoup = new MessageGroup();
                        string groupValue = reader["FGROUPVALUE"].ToString();
                        string groupDispaly = reader["FGROUPDISPLAY"].ToString();
                        string sumValue = reader["FSUMVALUE"].ToString();
                        string groupFromID = reader["FGROUPFORMID"].ToString();
                        string sumValueName = reader["FSUMVALUENAME"].ToString();
                        if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(groupDispaly))
                        {
                            groupDispaly = groupValue;
                        }
                        msgGoup.GroupDisplay = groupDispaly;
                        msgGoup.GroupValue = groupValue;
                        msgGoup.SummaryValue = sumValue;
                        msgGoup.GroupFormId = groupFromID;
                        msgGoup.GroupId = groupId;
                        msgGoup.GroupSummaryName = sumValueName;
                        // Here grouping is decided by the group value rather than by the field
                        // name, and the flag only affects DispalyModel.
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(groupValue))
                        {
                            excuteGroup = true;
                        }
                        msgGoups[groupId] = msgGoup;
                    }
                    else
                    {
                        msgGoup = msgGoups[groupId];
                    }
                    WarnAppMessageDetial messageDetial = this.CreateWarnAppMessageDetial(ctx, displayFields, msgId, resultSet);
                    msgGoup.MessageDetialCollection.Add(messageDetial);
                }
                this.SetGroupMessageContent(ctx, msgGoups, displayFields);
                WarnAppMessage appMessage = new WarnAppMessage
                {
                    MessageId = userSummryId,
                    DispalyModel = (excuteGroup ? 1 : 2),
                    SettingId = 1,
                    MessageGroup = msgGoups.Select<KeyValuePair<long, MessageGroup>, MessageGroup>(delegate (KeyValuePair<long, MessageGroup> c) {
                        return c.Value;
                    }).ToList<MessageGroup>()
                };
                return appMessage;
            }
        }

        /// <summary>
        /// Lists light-app settings with their localized title and the user's enable flag, limited
        /// to settings for which the user holds at least one summary entry. A missing status row
        /// counts as enabled, since the CASE maps only an explicit '0' to 0. Example: settings 1, 2
        /// and 3, a status row (2, '0') and summaries only for 2 and 3 yield setting 2 disabled and
        /// setting 3 enabled.
        /// </summary>
        public UserDisplayMsgSettingCollection GetUserDisplayMsgSettingCollection(Context ctx, long userId)
        {
            List<DisplayAppMessageSetting> collection = new List<DisplayAppMessageSetting>();
            string sql = @" SELECT SE.FWARNSOLUTIONID, SE.FID,SEL.FTITLE,SE.FID,CASE WHEN ST.FISENABLE = '0' THEN 0 ELSE 1 END FISENABLE  
 FROM T_BAS_WARNAPPSETTING SE
 INNER JOIN T_BAS_WARNAPPSETTING_L SEL ON SEL.FID = SE.FID AND SEL.FLOCALEID=@FLOCALEID
 INNER JOIN T_BAS_WARNSOLUTION WS ON WS.FID = SE.FWARNSOLUTIONID
 LEFT JOIN T_BAS_WARNAPPUSERSETSTATUS  ST  ON ST.FUSERID =@FUSERID  AND SE.FID = ST.FLAPPSETID ";
            // Same locale fallback as in GetUserSummaryMessage; settings without a title row in
            // that locale are left out.
            int lcid = 2052;
            if (ctx.UserLocale != null)
            {
                lcid = ctx.UserLocale.LCID;
            }
            List<SqlParam> paramList = new List<SqlParam>
            {
                new SqlParam("@FLOCALEID", KDDbType.Int32, lcid),
                new SqlParam("@FUSERID", KDDbType.Int64, userId)
            };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    string title = reader["FTITLE"].ToString();
                    // SE.FID appears twice in the select list, and both columns hold the same
                    // value, so reading it by name gives the setting id either way.
                    int settingId = int.Parse(reader["FID"].ToString());
                    int isEnable = int.Parse(reader["FISENABLE"].ToString());

                    collection.Add(new DisplayAppMessageSetting
                    {
                        Title = title,
                        AppSettingId = settingId,
                        IsEnable = (isEnable == 1)
                    });
                }
            }
            //1.筛选出消息中存在的和配置的集合
            sql = @"SELECT DISTINCT SU.FLAPPSETID
FROM T_BAS_WARNLIGHTAPPSUMMARY SU
INNER JOIN T_BAS_WARNUSERSUMMARY US ON US.FSUMMARYID = SU.FID AND US.FUSERID=@FUSERID";
            paramList = new List<SqlParam> {
                new SqlParam("@FUSERID", KDDbType.Int64, userId)
             };
            // Ids of settings that actually have summaries for this user, as found by the query
            // just run.
            List<int> ids = new List<int>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    int settingId = int.Parse(reader["FLAPPSETID"].ToString());
                    ids.Add(settingId);
                }
            }
            // The intersection is done in memory: a setting is kept when any collected id equals
            // its AppSettingId, and the order of the first query is preserved.
            collection = collection.Where<DisplayAppMessageSetting>(delegate (DisplayAppMessageSetting c) {
                return ids.Any<int>(delegate (int id) {
                    return id == c.AppSettingId;
                });
            }).ToList<DisplayAppMessageSetting>();
            return new UserDisplayMsgSettingCollection(collection);
        }

        /// <summary>
        /// Passes the flag to WarnAppUserSetStatusService.SetEnableStatus and reports its boolean
        /// outcome as Successful.
        /// </summary>
        public ResultInfo SetUserDisplayMsgSetting(Context ctx, long userId, int appSettingId, bool isEnable)
        {
            WarnAppUserSetStatusService service = new WarnAppUserSetStatusService();
            bool suscoess = service.SetEnableStatus(ctx, userId, appSettingId, isEnable);
            return new ResultInfo
            {
                Successful = suscoess
            };
        }

        /// <summary>
        /// Wraps the id in a one-element list. An id with no matching message yields the localized
        /// failure from ProcessMessageList.
        /// </summary>
        public ResultInfo ProcessMessage(Context ctx, long messageId)
        {
            return this.ProcessMessageList(ctx, new List<long> { messageId });
        }

        /// <summary>
        /// Collects the content of one user message and pushes it to one recipient. A blank opeId
        /// makes SendXTMessage fail before anything is sent.
        /// </summary>
        public ResultInfo SendRemindersMessasge(Context ctx, long messageId, string opeId)
        {
            List<string> messages = this.GetWarnLightAppXTMessage(ctx, new List<long> { messageId });
            return this.SendXTMessage(ctx, messages, new List<string> { opeId });
        }
        
        /// <summary>
        /// Loads the inside message behind each user-message id, together with its solution and
        /// warn object, and passes all of them to one WarnMessageProcessor. The solution id and
        /// warn object are overwritten on every row. All messages are therefore processed with the
        /// metadata of whichever row was read last.
        /// </summary>
        public ResultInfo ProcessMessageList(Context ctx, List<long> messageIds)
        {
            string messageIdsSqlStr = StringUtils.GetSqlWithCardinality(messageIds.Distinct<long>().Count<long>(), "@IDS", 1, false);
            string sql = @"  SELECT  SI.FWARNSOLUTIONID,WS.FWARNOBJECT, UM.FID,IM.FKeyValue,IM.FID MSGID,IM.FProcessStatus,IM.FTitle,IM.FContent
  FROM T_BAS_WARNUSERMESSAGE UM
  INNER JOIN  T_BAS_WARNLIGHTAPPMSG LM ON LM.FMSGID = UM.FLAPPMSGID
  INNER JOIN T_BAS_WARNAPPSETTING SI ON SI.FID = LM.FLAPPSETID
  INNER JOIN T_BAS_WARNINSIDEMESSAGE IM ON UM.FWARNMSGID = IM.FID
  INNER JOIN T_BAS_WARNSOLUTION WS ON WS.FID =SI.FWARNSOLUTIONID
 WHERE EXISTS(" + messageIdsSqlStr + " WHERE b.FID= UM.FID)";
            List<SqlParam> paramList = new List<SqlParam> {
                 new SqlParam("@IDS", KDDbType.udt_inttable, messageIds.ToArray())
            };
            string soultionId = string.Empty;
            string warnobject = string.Empty;
            List<WarnInsideMessage> messages = new List<WarnInsideMessage>();

            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    // IsProcess is true only when FProcessStatus reads exactly "1". Any other
                    // value, including a null column, counts as not processed.
                    WarnInsideMessage message = new WarnInsideMessage
                    {
                        KeyValue = reader["FKeyValue"].ToString(),
                        Id = reader["MSGID"].ToString(),
                        IsProcess = reader["FProcessStatus"].ToString() == "1",
                        Title = reader["FTitle"].ToString(),
                        Content = reader["FContent"].ToString()
                    };
                    soultionId = reader["FWARNSOLUTIONID"].ToString();

                    warnobject = reader["FWARNOBJECT"].ToString();
                    messages.Add(message);
                }
            }
            // An empty result covers unknown ids as well as ids whose chain of inner joins breaks,
            // such as a missing inside message, setting or solution.
            if (messages.Count < 1)
            {
                return new ResultInfo(ResManager.LoadKDString("指定消息不存在或是消息内容不完整", "002002030033792", SubSystemType.BOS, new object[0]), false);
            }
            
            // Loads the metadata of the solution form, the warn object form and that object's data
            // source form before the processor is created.
            WarnSoultionData soultionData = this.GetWarnSoultionData(ctx, soultionId, warnobject);
            WarnMessageProcessor processor = new WarnMessageProcessor(ctx, soultionData);
            ResultInfo result = processor.Process(messages);
            return result;
        }

        /// <summary>
        /// Same as SendRemindersMessasge, but for many messages sent to one recipient.
        /// </summary>
        public ResultInfo SendRemindersMessasgeListToOpeId(Context ctx, List<long> messageIds, string opeId)
        {
            List<string> messages = this.GetWarnLightAppXTMessage(ctx, messageIds);
            return this.SendXTMessage(ctx, messages, new List<string>(new string[] { opeId }));
        }

        /// <summary>
        /// Sends every collected message to every listed recipient. The validation in SendXTMessage
        /// rejects the whole call if any id is blank.
        /// </summary>
        public ResultInfo SendRemindersMessasgeToOpeIds(Context ctx, List<long> messageIds, List<string> opeIds)
        {
            List<string> messages = this.GetWarnLightAppXTMessage(ctx, messageIds);
            return this.SendXTMessage(ctx, messages, opeIds);
        }

        /// <summary>
        /// Returns every summary id of one setting, newest FCREATETIME first, or an empty list when
        /// there are none.
        /// </summary>
        public List<long> GetWarnSummaryIdsByLAppSettingId(Context ctx, int lightAppSetId)
        {
            string sql = "SELECT FID FROM T_BAS_WARNLIGHTAPPSUMMARY WHERE FLAPPSETID =@FLAPPSETID ORDER BY FCREATETIME DESC";
            SqlParam param = new SqlParam("@FLAPPSETID", KDDbType.Int32, lightAppSetId);
            List<long> summaryIds = new List<long>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, param))
            {
               while (reader.Read())
                {
                    summaryIds.Add(long.Parse(reader["FID"].ToString()));
                }
            }
            return summaryIds;
        }

        /// <summary>
        /// Deletes the user entries that reference the summaries first, then the summaries
        /// themselves. This order leaves no T_BAS_WARNUSERSUMMARY row pointing at a removed
        /// summary. The return value reflects only the second statement: true when at least one
        /// summary row was deleted.
        /// </summary>
        public bool DeleteWarnSummaryByIds(Context ctx, long[] summaryIds)
        {
            // One subquery text serves both deletes, and each execution binds its own @IDS
            // parameter with the same ids.
            string sqlCon = StringUtils.GetSqlWithCardinality(summaryIds.Distinct<long>().Count<long>(), "@IDS", 1, false);
            string sql = "  DELETE FROM T_BAS_WARNUSERSUMMARY WHERE EXISTS (" + sqlCon + " WHERE b.FID=T_BAS_WARNUSERSUMMARY.FSUMMARYID)";
            DBUtils.Execute(ctx, sql, new SqlParam("@IDS", KDDbType.udt_inttable, summaryIds));
            string sqltask = " DELETE  FROM T_BAS_WARNLIGHTAPPSUMMARY WHERE  EXISTS (" + sqlCon + " WHERE b.FID=T_BAS_WARNLIGHTAPPSUMMARY.FID)";
            int result = DBUtils.Execute(ctx, sqltask, new SqlParam("@IDS", KDDbType.udt_inttable, summaryIds));
            return result > 0;
        }

        /// <summary>
        /// Removes the summaries of one setting created strictly after time, together with their
        /// user entries, deleting the entries first. Example: with time 10:00, a summary created at
        /// 10:00 stays and one created at 10:01 is removed. Returns true when at least one summary
        /// row was deleted; user-entry deletions do not count toward the result.
        /// </summary>
        public bool DeleteWarnSummaryBySettingId(Context ctx, long lappSettId, DateTime time)
        {
            string sql = "  DELETE FROM T_BAS_WARNUSERSUMMARY WHERE FLAPPSETID=@FLAPPSETID AND EXISTS (SELECT FSUMMARYID FROM T_BAS_WARNLIGHTAPPSUMMARY WS WHERE FCREATETIME > @ENDTIME\r\n  AND WS.FID = T_BAS_WARNUSERSUMMARY.FSUMMARYID AND FLAPPSETID=@FLAPPSETID)";
            List<SqlParam> paramList = new List<SqlParam>
            {
                new SqlParam("@FLAPPSETID", KDDbType.Int32, lappSettId),
                new SqlParam("@ENDTIME", KDDbType.DateTime, time)
            };
            DBUtils.Execute(ctx, sql, paramList);
            string sqlsum = " DELETE  FROM T_BAS_WARNLIGHTAPPSUMMARY  WHERE  FLAPPSETID=@FLAPPSETID AND  FCREATETIME > @ENDTIME ";
            List<SqlParam> paramListSum = new List<SqlParam>
            {
                new SqlParam("@FLAPPSETID", KDDbType.Int32, lappSettId),
                new SqlParam("@ENDTIME", KDDbType.DateTime, time)
            };
            int result = DBUtils.Execute(ctx, sqlsum, paramListSum);
            return result > 0;
        }

        /// <summary>
        /// Same lookup pattern as GetAppMsgSummaryLightAppSettingId, keyed by the user-summary
        /// entry id. A result of 0 tells the callers that the entry does not exist.
        /// </summary>
        protected int GetUserSummryLightAppSettingId(Context ctx, long userSummryId)
        {
            string sql = "SELECT FLAPPSETID FROM T_BAS_WARNUSERSUMMARY WHERE FENTRYID =@FENTRYID";
            List<SqlParam> paramList = new List<SqlParam>
            {
                new SqlParam("@FENTRYID",KDDbType.Int64,userSummryId)
            };
            int settingId = 0;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    settingId = int.Parse(reader["FLAPPSETID"].ToString());
                }
            }
            return settingId;
        }

        /// <summary>
        /// Pushes every message text to every recipient, one service call per pair, so 2 recipients
        /// and 3 messages give 6 sends. It fails before sending when the recipient list is empty or
        /// holds any blank id. After a failed send the result becomes unsuccessful and takes that
        /// send's message, and the remaining sends still run. The last failure's text is the one
        /// returned.
        /// </summary>
        protected ResultInfo SendXTMessage(Context ctx, List<string> messages, List<string> opeIds)
        {
            if (opeIds.Count < 1 || opeIds.Any<string>(delegate (string c) {
                return ObjectUtils.IsNullOrEmptyOrWhiteSpace(c);
            }))
            {
                return new ResultInfo {
                    Successful = false,
                    Message = ResManager.LoadKDString("用户opeid为空", "002002030034102", SubSystemType.BOS, new object[0])
                };
            }
            // An empty message list is only logged. Execution continues, the loops below do
            // nothing, and the method returns success.
            if (ListUtils.IsEmpty(messages))
            {
                Logger.Info("WARN", string.Format("XunTongService AnsySendMessage is true.xtMessage is empty.opids:{0}", string.Join(",", opeIds)));
            }
            
            // Account id and key stay empty unless the public account record exists and both
            // AccountID and AccountKey are non-blank.
            var publicAccount = this.LoadPubAccount(ctx);
            string pubAcctCode = string.Empty;
            string pubAcctKey = string.Empty;
            if (publicAccount != null && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(publicAccount["AccountID"]) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(publicAccount["AccountKey"]))
            {
                pubAcctCode = publicAccount["AccountID"].ToString();
                pubAcctKey = publicAccount["AccountKey"].ToString();
            }
            
            SystemParameterService configService = new SystemParameterService();
            // FCloudServiceHost in this parameter set is the base of every message URL.
            DynamicObject oParaValue = configService.Load(ctx, 0L, 0L, "BOS_XunTongConfig", 0L, true);
            // Once a public account is configured, the host parameter is required. Without an
            // account, a missing host is not an error and falls through to the fallback base.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(pubAcctCode) && ((oParaValue == null) || ObjectUtils.IsNullOrEmptyOrWhiteSpace(oParaValue["FCloudServiceHost"])))
            {
                return new ResultInfo {
                    Successful = false,
                    Message = ResManager.LoadKDString("未配置轻应用外网地址", "002002030034180", SubSystemType.BOS, new object[0])
                };
            }
            string dotform = null;
            if (((oParaValue != null) && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(oParaValue["FCloudServiceHost"])))
                dotform = ((oParaValue["FCloudServiceHost"] ?? "")).ToString();

            // Fallback base, used when no host value was found.
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(dotform))
            {
                dotform = "http://lightapp.example/";
            }

            // Backslashes become slashes and trailing slashes are trimmed, so a host ending in "/"
            // or "\" does not produce a doubled slash before LightApps. The doubled braces leave
            // {0} as the placeholder filled per message below.
            var url_template = string.Format("{0}/LightApps/BAS/warn/WarnMsgShow.html?msg={{0}}", dotform.Replace("\\", "/").TrimEnd(new char[] { '/' }));
            ResultInfo resultInfo = new ResultInfo();
            resultInfo.Successful = true;

            // 批量发送消息，并判断每一个发布是否成功
            foreach (var opeId in opeIds)
            {
                // Recipients form the outer loop, so each recipient gets all messages in query
                // order before the next recipient is served.
                foreach (var msg in messages)
                {
                    // A new message object is built for every send and addressed to a single user.
                    var xtMessage = new XunTongMessage();
                    xtMessage.Title = ResManager.LoadKDString("业务监控", "002002030033794", SubSystemType.BOS, new object[0]);
                    // Local time of the send in the 14-digit yyyyMMddHHmmss form.
                    xtMessage.Date = DateTime.Now.ToString("yyyyMMddHHmmss");
                    xtMessage.Text = msg;
                    xtMessage.PubAcctCode = pubAcctCode;
                    xtMessage.PubAcctKey = pubAcctKey;
                    xtMessage.Users = new List<string> { opeId };
                    xtMessage.AppId = "YOUR_APP_ID";
                    // HttpUtility.UrlEncode turns spaces into '+', and these are rewritten to %20.
                    // The full message text travels in the msg parameter of the URL.
                    xtMessage.Url = string.Format(url_template, HttpUtility.UrlEncode(msg).Replace("+", "%20"));
                    xtMessage.Todo = 1;
                    xtMessage.IsOpenUser = true;
                    xtMessage.msgSource = "BOS_Warn";
                    xtMessage.msgSummary = msg;
                    //发送云讯消息
                    XTSendResult result = Contracts.ServiceFactory.GetXunTongService(ctx).AnsySendMessage(ctx, xtMessage, "YOUR_APP_ID");
                    // A failed send is logged and skipped, and later sends still go out.
                    if (!result.IsSuccess)
                    {
                        resultInfo.Successful = false;
                        resultInfo.Message = result.Msg;
                        // The serialized message includes the account key, which MaskSecret
                        // replaces before the text reaches the log.
                        Logger.Info("WARN", string.Format("XunTongService AnsySendMessage is false.xtMessage:{0}", MaskSecret(KDObjectConverter.SerializeObject(xtMessage), pubAcctKey)));
                        continue;
                    }
                    Logger.Info("WARN", string.Format("XunTongService AnsySendMessage is true.xtMessage:{0}", MaskSecret(KDObjectConverter.SerializeObject(xtMessage), pubAcctKey)));
                }
            }
            return resultInfo;
        }

        /// <summary>
        /// Replaces every occurrence of secret in text with asterisks. An empty text or empty
        /// secret returns text unchanged, which also keeps string.Replace from being called with an
        /// empty search value, which it rejects.
        /// </summary>
        private static string MaskSecret(string text, string secret)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(secret))
            {
                return text;
            }
            return text.Replace(secret, "******");
        }

        /// <summary>
        /// Returns one content string per user-message id that has an inside message. The localized
        /// row is preferred, and the base FCONTENT is used when the localized content is empty or
        /// missing. The locale id is a constant here, and ctx.UserLocale is not read.
        /// </summary>
        private List<string> GetWarnLightAppXTMessage(Context ctx, List<long> messageIds)
        {
            string messageIdsSqlStr = StringUtils.GetSqlWithCardinality(messageIds.Distinct<long>().Count<long>(), "@IDS", 1, false);

            string sql = @"SELECT WS.FCONTENT,WSL.FCONTENT FCONTENTL FROM   T_BAS_WARNUSERMESSAGE M
INNER JOIN T_BAS_WARNINSIDEMESSAGE  WS ON M.FWARNMSGID = WS.FID
LEFT JOIN T_BAS_WARNINSIDEMESSAGE_L WSL ON WS.FID = WSL.FID AND WSL.FLOCALEID = @FLOCALEID
WHERE EXISTS(" + messageIdsSqlStr + " WHERE b.FID=M.FID)";
            int localeId = 2052;
            List<SqlParam> paramList = new List<SqlParam> {
                new SqlParam("@FLOCALEID", KDDbType.Int32, localeId),
                new SqlParam("@IDS", KDDbType.udt_inttable, messageIds.ToArray())
            };
            List<string> messages = new List<string>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    string message = reader["FCONTENTL"].ToString();
                    // When the left join finds no localized row, the column is DBNull, whose
                    // string form is empty, so it takes the same fallback as an empty translation.
                    if (StringUtils.IsEmpty(message))
                    { 
                        message = reader["FCONTENT"].ToString();
                    }
                    messages.Add(message);
                }
            }
             
            return messages;
        }

        private List<string> GetWarnMessageIds(Context ctx, List<long> messageIds)
        {
            string messageIdsSqlStr = StringUtils.GetSqlWithCardinality(messageIds.Distinct<long>().Count<long>(), "@IDS", 1, false);

            string sql = "SELECT WS.FWARNMSGID FROM T_BAS_WARNUSERMESSAGE M\r\nINNER JOIN T_BAS_WARNINSIDEMESSAGE  WS ON M.FWARNMSGID = WS.FID\r\nWHERE EXISTS(" + messageIdsSqlStr + " WHERE b.FID=M.FID)";
            List<SqlParam> paramList = new List<SqlParam> {
                 new SqlParam("@IDS", KDDbType.udt_inttable, messageIds.ToArray())
            };
            List<string> ids = new List<string>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    ids.Add(reader["FWARNMSGID"].ToString());
                }
            }
            return ids;
        }

        /// <summary>
        /// Loads the BOS_PublicAccount form metadata and returns the first record whose FNumber
        /// equals the constant code in the filter, or null when none exists. SendXTMessage reads
        /// AccountID and AccountKey from the result.
        /// </summary>
        public DynamicObject LoadPubAccount(Context ctx)
        {
            IMetaDataService metaService = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata meta = (FormMetadata)metaService.Load(ctx, "BOS_PublicAccount", true);
            OQLFilter filter = new OQLFilter();
            filter.Add(new OQLFilterHeadEntityItem
            {
                EntityKey = "PUBLICACCOUNT",
                FilterString = string.Format(" FNumber='{0}' ", "SYS_YWJK")
            });

            DynamicObject[] collection = ServiceHelper.GetService<IViewService>().Load(ctx, meta.BusinessInfo, null, filter);
            if (collection.Length > 0)
            {
                return collection[0];
            }
            return null;
        }

        private WarnLightAppSetting GetWarnMessageLightAppSetting(Context ctx, long appMessageId)
        {
            string sql = " SELECT FLAPPSETID FROM T_BAS_WARNLIGHTAPPSUMMARY WHERE FID =@FID";
            List<SqlParam> paramList = new List<SqlParam>
            {
                new SqlParam("@FID",KDDbType.Int64,appMessageId)
            };
            int appSettingId = 0;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    appSettingId = int.Parse(reader["FLAPPSETID"].ToString());
                }
            }
            WarnAppSettingService appSettingService = new WarnAppSettingService();
            WarnLightAppSetting lightAppSetting = appSettingService.GetWarnLightAppSetting(ctx, appSettingId);
            return lightAppSetting;
        }

        /// <summary>
        /// Sorts the display fields by NumberDisplay and adds a title field for each field in band
        /// "0"-"2". ColumnCount is set to the largest count among bands 0-2, 10-12 and 20-22.
        /// Example: codes 0, 1, 10, 20, 21 and 22 give counts 2, 1 and 3, so ColumnCount is 3.
        /// Fields with any other code add no title and are not counted. Titles are appended, so
        /// repeated calls on one group add the same titles again.
        /// </summary>
        private void SetGroupMessageDisplay(MessageGroup msgGoup, List<LightAppDisplayField> displayFields)
        {
            int[] counts = new int[3];
            // The sort compares strings, so "10" comes before "2". The title list holds only
            // band-0 codes, which sort in their numeric order anyway.
            displayFields = displayFields.OrderBy<LightAppDisplayField, string>(delegate (LightAppDisplayField c) {
                return c.NumberDisplay;
            }).ToList<LightAppDisplayField>();
            foreach (LightAppDisplayField displayField in displayFields)
            {
                string fieldName = displayField.Name;
                if (fieldName != null)
                {
                    // A dotted name keeps its second segment after the outer braces are trimmed:
                    // "{a.b}" and "{a.b.c}" both become "b". An undotted "{b}" just loses its
                    // braces, and a null name becomes empty.
                    if (fieldName.Contains("."))
                    {
                        string vl = fieldName.Trim(new char[] { '{', '}' });
                        fieldName = vl.Split(new char[] { '.' })[1];
                    }
                    else
                    {
                        fieldName = fieldName.Trim(new char[] { '{', '}' });
                    }
                }
                else
                {
                    fieldName = string.Empty;
                }
                if (((displayField.NumberDisplay == "0") || (displayField.NumberDisplay == "1")) || (displayField.NumberDisplay == "2"))
                {
                    msgGoup.MessageTitleFields.Add(new MessageTitleField
                    {
                        Name = fieldName,
                        Filed = displayField.FieldName
                    });
                    counts[0]++;
                }
                if (((displayField.NumberDisplay == "10") || (displayField.NumberDisplay == "11")) || (displayField.NumberDisplay == "12"))
                {
                    counts[1]++;
                }
                if (((displayField.NumberDisplay == "20") || (displayField.NumberDisplay == "21")) || (displayField.NumberDisplay == "22"))
                {
                    counts[2]++;
                }
            }
            msgGoup.ColumnCount = counts.Max();
        }

        /// <summary>
        /// Turns one message's result JSON into a detail. Fields with NumberDisplay "0"-"2" go to
        /// Head, "10"-"12" to the first row and "20"-"22" to the second. Every field with any other
        /// code gets a row of its own after those two, and empty rows are dropped at the end.
        /// Without display fields the detail carries only its id and Status 0.
        /// </summary>
        private WarnAppMessageDetial CreateWarnAppMessageDetial(Context ctx, List<LightAppDisplayField> displayFields, long msgId, string json)
        {
            WarnAppMessageDetial details = new WarnAppMessageDetial
            {
                MessageId = msgId,
                Status = 0
            };
            if ((displayFields == null) || (displayFields.Count < 1))
            {
                return details;
            }
            List<MessageValueCollection> sources = new List<MessageValueCollection>();
            int n;
            // The two fixed row slots are created first, so bands 10-12 and 20-22 always come
            // before the one-per-field rows added for other codes.
            for (n = 0; n < 2; n++)
            {
                sources.Add(new MessageValueCollection());
            }
            // A blank json string parses to null; it is read as an empty result, so every field
            // gets an empty cell.
            Dictionary<string, object> dictionary = KDObjectConverter.DeserializeObject<Dictionary<string, object>>(json) ?? new Dictionary<string, object>();
            displayFields = displayFields.OrderBy<LightAppDisplayField, string>(delegate (LightAppDisplayField c) {
                return c.NumberDisplay;
            }).ToList<LightAppDisplayField>();
            foreach (LightAppDisplayField displayField in displayFields)
            {
                object value = null;
                // Keys must equal displayField.Field exactly. A missing key yields an empty
                // string, which still passes through the formatter.
                if (!dictionary.TryGetValue(displayField.Field, out value))
                {
                    value = string.Empty;
                }

                // Values are formatted before the band is chosen, so Head values are formatted as
                // well.
                value = LightAppStyleFormatterHelper.FormatDispalyValue(ctx, displayField, value);

                int pNumber = 0;
                if (((displayField.NumberDisplay == "0") || (displayField.NumberDisplay == "1")) || (displayField.NumberDisplay == "2"))
                {
                    pNumber = 0;
                }
                else if (((displayField.NumberDisplay == "10") || (displayField.NumberDisplay == "11")) || (displayField.NumberDisplay == "12"))
                {
                    pNumber = 1;
                }
                else if (((displayField.NumberDisplay == "20") || (displayField.NumberDisplay == "21")) || (displayField.NumberDisplay == "22"))
                {
                    pNumber = 2;
                }
                else
                {
                    pNumber = 99;
                }
                // A null result from the formatter is shown as an empty string.
                string sValue = (value == null) ? string.Empty : value.ToString();
                string dispalyname = displayField.Name;
                if (dispalyname != null)
                {
                    if (dispalyname.Contains("."))
                    {
                        string vl = dispalyname.Trim(new char[] { '{', '}' });
                        dispalyname = vl.Split(new char[] { '.' })[1];
                    }
                    else
                    {
                        dispalyname = dispalyname.Trim(new char[] { '{', '}' });
                    }
                }
                else
                {
                    dispalyname = string.Empty;
                }
                MessageValue item = new MessageValue
                {
                    Number = pNumber,
                    Color = this.ColorAnalytic(displayField.Color),
                    Value = sValue,
                    Name = dispalyname
                };
                // Example: codes "1", "11", "12", "5" and "7" put one value in Head. Rows become
                // [11, 12], [5] and [7] once the empty second slot is removed.
                if (pNumber == 0)
                {
                    details.Head.Add(item);
                }
                else if (pNumber == 1)
                {
                    sources[0].Add(item);
                }
                else if (pNumber == 2)
                {
                    sources[1].Add(item);
                }
                else if (pNumber == 99)
                {
                    MessageValueCollection c2 = new MessageValueCollection();
                    c2.Add(item);
                    sources.Add(c2);
                }
            }
            details.Rows.AddRange(sources.Where<MessageValueCollection>(delegate (MessageValueCollection c) {
                return c.Count > 0;
            }));
            return details;
        }
        
        /// <summary>
        /// A 9-character value is read as #AARRGGBB: the '#' and alpha pair are dropped and a '#'
        /// is added back, so "#80FF0000" becomes "#FF0000". Other lengths are returned unchanged.
        /// color must be non-null because Length is read first.
        /// </summary>
        private string ColorAnalytic(string color)
        {
            if (color.Length == 9)
            {
                //ARGB
                color = "#" + color.Substring(3);
            }
            return color;
        }
        
        /// <summary>
        /// For each group with a non-blank GroupFieldName, builds a two-value title (display text,
        /// then summary value) and an extended info from the group value and form id. Every group
        /// then gets its title fields and column count from the display fields. A group with a
        /// blank field name keeps whatever GroupTitle it already had.
        /// </summary>
        private void SetGroupMessageContent(Context ctx, Dictionary<long, MessageGroup> msgGoups,
               List<LightAppDisplayField> displayFields)
        {
            foreach (KeyValuePair<long, MessageGroup> msgGoup in msgGoups)
            {
                string groupValue = msgGoup.Value.GroupValue;
                string groupDisplay = msgGoup.Value.GroupDisplay;
                string summayValue = msgGoup.Value.SummaryValue;
                string groupFormID = msgGoup.Value.GroupFormId;
                //判断是否需要
                string groupFieldName = msgGoup.Value.GroupFieldName;

                if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(groupFieldName))
                {
                    msgGoup.Value.GroupTitle = new MessageGroupTitle()
                    {
                        Titles = CreateTitleMessageValue(groupDisplay, summayValue)
                    }; 
                    // ExendInfo stays null when the group value, the form id or the builder is
                    // missing.
                    msgGoup.Value.GroupTitle.ExendInfo = CreateTitle2MessageValue(ctx, groupValue, groupFormID);
                }
                SetGroupMessageDisplay(msgGoup.Value, displayFields);
            }
        }

        /// <summary>
        /// Value numbers 1 and 2 mark the group display text and the summary value; color and style
        /// are left empty.
        /// </summary>
        private MessageValueCollection CreateTitleMessageValue(string groupDispaly, string sumValue)
        {
            MessageValueCollection titles = new MessageValueCollection();
            titles.Add(new MessageValue { Value = groupDispaly, Number = 1, Color = "", Style = "" });
            titles.Add(new MessageValue { Value = sumValue, Number = 2, Color = "", Style = "" });
            return titles;
        }

        /// <summary>
        /// Returns null when the group value or form id is blank, or when the provider has no
        /// builder for key 1. Otherwise the builder produces the extra group info from the group
        /// value, with the form id as its only extra argument.
        /// </summary>
        private MessageGroupExtendInfo CreateTitle2MessageValue(Context ctx, string groupValue, string groupFromID)
        {
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(groupValue))
            {
                return null;
            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(groupFromID))
            {
                return null;
            }
            var builder = GroupExdTitleBuildProvider.DefaultProvier.GetBuilder(1);
            if (builder == null)
            {
                return null;
            }
            MessageGroupExtendInfo extendInfo = builder.GetExtendInfo(ctx, groupValue, new object[] { groupFromID });
            return extendInfo;
        }

        /// <summary>
        /// Loads three form metadata objects: the fixed warn solution form, the warn object form
        /// named by warnobjectId, and the form that warn object uses as its data source. The warn
        /// object's business form must be a WarnForm, or the cast throws InvalidCastException.
        /// </summary>
        private WarnSoultionData GetWarnSoultionData(Context ctx, string warnSoultionId, string warnobjectId)
        {
            IMetaDataService metaDataService = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata solutionMetadata = (FormMetadata)metaDataService.Load(ctx, "BAS_WarnSolution", true);
            FormMetadata warnMetatda = (FormMetadata)metaDataService.Load(ctx, warnobjectId, true);

            WarnForm warnForm = (WarnForm)warnMetatda.BusinessInfo.GetForm();
            FormMetadata objectForm = (FormMetadata)metaDataService.Load(ctx, warnForm.DataSourceId, true);
            return new WarnSoultionData(warnSoultionId, solutionMetadata, warnMetatda, objectForm);
        }

 
    }
}

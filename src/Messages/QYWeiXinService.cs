/*
 * Sends single-article news messages and plain text messages to WeChat Work recipients, and looks
 * up a default agent. Each send first resolves a secret for the AppId: from the agent when the
 * account is of Agent type, otherwise from the first management group. It then obtains an access
 * token and maps system user ids to WeChat ids through T_BAS_WXuserMap. The two
 * MobileResponse-returning SendNews overloads report failures as Errcode -1 with a localized
 * message and record each completed server call through WriteLogs. SendMessageNews and SendMessage
 * return silently on any lookup failure and write no log.
 */
using Kingdee.BOS.App.Core.WeiXin;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Messages;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Objects.WeiXin;
using Kingdee.BOS.Log;
using Kingdee.BOS.Mobile.DataEnties;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.QyWeiXin.AdvancedAPIs;
using Kingdee.BOS.QyWeiXin.CommonAPIs;
using Kingdee.BOS.QyWeiXin.Entities;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.Messages
{
    /// <summary>
    /// 企业微信服务
    /// </summary>
    public class QYWeiXinService : IQYWeiXinService
    {
        /// <summary>
        /// 发布应用消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public MobileResponse SendNews(Context ctx, MobileMessage message)
        {
            //创建返回对象
            MobileResponse response = new MobileResponse();
            // One UserWeiXinService instance serves the account, agent and management-group
            // lookups below.
            UserWeiXinService userWeiXinService = new UserWeiXinService();
            // The account is looked up by AppId alone; AgentId only matters once the account type
            // is known.
            WeiXinOfficialAccount officialAccount = userWeiXinService.GetWXOfficialAccountSingle(ctx, message.AppId);
            if (officialAccount == null)
            {
                // -1 marks failures detected here, before any server call, as distinct from the
                // server error codes copied into the response later.
                response.Errcode = -1;
                response.Errmsg = ResManager.LoadKDString("没有找到相关的公众号。", "00215132030037775", SubSystemType.FRAMEWORK);
                return response;
            }
            string secret = string.Empty;
            // The account type decides where the secret comes from: an Agent account uses that
            // agent's AgentSecret, and every other type uses a management group's CorpSecret.
            if (officialAccount.OfficialAccType == WeiXinOfficialAccountType.Agent)
            {
                //获取App
                WeiXinQyAgent agent = userWeiXinService.GetAgentSingle(ctx, message.AppId, message.AgentId);
                if (agent == null)
                {
                    response.Errcode = -1;
                    response.Errmsg = ResManager.LoadKDString("没有找到相关的应用。", "00215132030037776", SubSystemType.FRAMEWORK);
                    return response;
                }
                secret = agent.AgentSecret;
            }
            else
            {
                // Both AppId and AgentId are passed to GetCrops, so the group list is narrowed by
                // the agent as well.
                List<WeiXinQyCrop> crops = userWeiXinService.GetCrops(ctx, message.AppId, message.AgentId);
                if (crops==null || crops.Count==0)
                {
                    response.Errcode = -1;
                    response.Errmsg = ResManager.LoadKDString("没有找到相关的管理组。", "00215132030037777", SubSystemType.FRAMEWORK);
                    return response;
                }
                // When several groups match, only the first one's secret is used.
                WeiXinQyCrop crop = crops[0];
                secret = crop.CorpSecret;
            }
            //token
            string token = AccessTokenContainer.TryGetQyToken(message.AppId, secret);
            //users
            List<string> weiXinUsers = GetQYWxUserFromUsers(ctx, message.Users, message.AppId);
            // A list holding only "@all" comes back unchanged from the mapping, so it passes this
            // check and reaches the server as the literal recipient "@all".
            if (weiXinUsers == null || weiXinUsers.Count == 0)
            {
                response.Errcode = -1;
                response.Errmsg = ResManager.LoadKDString("没有找到相关的接收人。", "00215132030037778", SubSystemType.FRAMEWORK);
                return response;
            }
            // Recipients are sent as one pipe-separated string, e.g. ["u1","u2"] becomes "u1|u2".
            string userstr = string.Join("|", weiXinUsers.ToArray());
            //article
            List<Article> articles = new List<Article>();
            // Exactly one article is sent; Text from the message becomes its Description.
            Article article = new Article();
            article.Title = message.Title;
            article.Description = message.Text;
            article.Url = message.MessageUrl;
            article.PicUrl = message.PicUrl;
            articles.Add(article);

            try
            {
                // Only the user string carries recipients; the two empty-string arguments are left
                // blank, and AgentId is sent as text.
                MassResult result = Kingdee.BOS.QyWeiXin.AdvancedAPIs.Mass.SendNews(token, userstr, "", "", message.AgentId.ToString(), articles, 0);
                response.Errcode = Convert.ToInt64(result.errcode);
                response.Errmsg = result.errmsg;
                // A log row is written only when the server call returns; if an exception is
                // thrown, no log is written.
                WriteLogs(ctx, message, response);
            }
            catch(Exception ex)
            {
                // The exception is logged and swallowed, so the caller receives the response with
                // Errcode and Errmsg never set by the send.
                Logger.Error("Mobile", ex.Message, ex);
            }
            return response;
        }

        /// <summary>
        /// Same flow as the MobileMessage overload, but built from loose arguments; pkId is used
        /// only as the log's SourceId.
        /// </summary>
        public MobileResponse SendNews(Context ctx, string pkId, string title, string context, string url, string picurl, List<string> users, string AppID, int AgentID)
        {
            //创建返回对象
            MobileResponse response = new MobileResponse();
            UserWeiXinService userWeiXinService = new UserWeiXinService();
            WeiXinOfficialAccount officialAccount = userWeiXinService.GetWXOfficialAccountSingle(ctx, AppID);
            if (officialAccount == null)
            {
                response.Errcode = -1;
                response.Errmsg = ResManager.LoadKDString("没有找到相关的公众号。", "00215132030037775", SubSystemType.FRAMEWORK);
                return response;
            }
            string secret = string.Empty;
            if (officialAccount.OfficialAccType == WeiXinOfficialAccountType.Agent)
            {
                //获取App
                WeiXinQyAgent agent = userWeiXinService.GetAgentSingle(ctx, AppID, AgentID);
                if (agent == null)
                {
                    response.Errcode = -1;
                    response.Errmsg = ResManager.LoadKDString("没有找到相关的应用。", "00215132030037776", SubSystemType.FRAMEWORK);
                    return response;
                }
                secret = agent.AgentSecret;
            }
            else
            {
                List<WeiXinQyCrop> crops = userWeiXinService.GetCrops(ctx, AppID, Convert.ToInt32(AgentID));
                if (crops == null || crops.Count == 0)
                {
                    response.Errcode = -1;
                    response.Errmsg = ResManager.LoadKDString("没有找到相关的管理组。", "00215132030037777", SubSystemType.FRAMEWORK);
                    return response;
                }
                WeiXinQyCrop crop = crops[0];
                secret = crop.CorpSecret;
            }
            //token
            string token = AccessTokenContainer.TryGetQyToken(AppID, secret);
            //users
            List<string> weiXinUsers = GetQYWxUserFromUsers(ctx, users, AppID);
            // The mapping call here filters by AppID only, not by AgentID, unlike SendMessageNews.
            if (weiXinUsers == null || weiXinUsers.Count == 0)
            {
                response.Errcode = -1;
                response.Errmsg = ResManager.LoadKDString("没有找到相关的接收人。", "00215132030037778", SubSystemType.FRAMEWORK);
                return response;
            }
            // Same pipe join as above, e.g. two mapped ids "a" and "b" give "a|b".
            string userstr = string.Join("|", weiXinUsers.ToArray());
            //article
            List<Article> articles = new List<Article>();
            Article article = new Article();
            article.Title = title;
            article.Description = context;
            article.Url = url;
            article.PicUrl = picurl;
            articles.Add(article);

            try
            {
                // Same server call as the other overload; the result's errcode is widened to long
                // for the response.
                MassResult result = Kingdee.BOS.QyWeiXin.AdvancedAPIs.Mass.SendNews(token, userstr, "", "", AgentID.ToString(), articles, 0);
                response.Errcode = Convert.ToInt64(result.errcode);
                response.Errmsg = result.errmsg;
                // A MobileMessage is assembled only for logging, with SourceType fixed to "wx" and
                // pkId as SourceId; Status and UseridList are not set here, so WriteLogs stores
                // whatever defaults they have.
                MobileMessage msg = new MobileMessage();
                msg.Title = title;
                msg.Text = context;
                msg.MessageUrl = url;
                msg.PicUrl = picurl;
                msg.SourceType = "wx";
                msg.SourceId = pkId;
                msg.AppId = AppID;
                msg.AgentId = AgentID;
                msg.Users = users;
                // Users holds the system user ids passed in, not the mapped WeChat ids.
                WriteLogs(ctx, msg, response);
            }
            catch (Exception ex)
            {
                Logger.Error("Mobile", ex.Message, ex);
            }
            return response;
        }

        /// <summary>
        /// Same secret, token and article steps as SendNews, but every failed lookup returns with
        /// no error report and no log, and the server result is discarded.
        /// </summary>
        public void SendMessageNews(Context ctx, string title, string message, string url, string picurl, List<string> users, string AppID, int AgentID)
        {
            UserWeiXinService userWeiXinService = new UserWeiXinService();
            WeiXinOfficialAccount officialAccount = userWeiXinService.GetWXOfficialAccountSingle(ctx, AppID);
            if (officialAccount == null)
                return;
            string secret = string.Empty;
            if (officialAccount.OfficialAccType == WeiXinOfficialAccountType.Agent)
            {
                //获取App
                WeiXinQyAgent agent = userWeiXinService.GetAgentSingle(ctx, AppID, AgentID);
                // A missing agent ends the call silently; the caller cannot tell this apart from a
                // successful send.
                if (agent == null)
                    return;
                secret = agent.AgentSecret;
            }
            else
            {
                List<WeiXinQyCrop> crops = userWeiXinService.GetCrops(ctx, AppID, Convert.ToInt32(AgentID));
                if (crops == null || crops.Count == 0)
                    return;
                WeiXinQyCrop crop = crops[0];
                secret = crop.CorpSecret;
            }
            //token
            string token = AccessTokenContainer.TryGetQyToken(AppID, secret);
            //users
            List<string> weiXinUsers = GetQYWxUserFromUsers(ctx, users, AppID, AgentID);
            // Recipient mapping here is filtered by both AppID and AgentID, so users mapped under
            // a different agent of the same account are left out.
            if (weiXinUsers == null || weiXinUsers.Count == 0)
                return;
            string userstr = string.Join("|", weiXinUsers.ToArray());
            //article
            List<Article> articles = new List<Article>();
            Article article = new Article();
            article.Title = title;
            article.Description = message;
            article.Url = url;
            article.PicUrl = picurl;
            articles.Add(article);
            // The MassResult is not inspected, and exceptions are not caught here, so they
            // propagate to the caller.
            MassResult result = Kingdee.BOS.QyWeiXin.AdvancedAPIs.Mass.SendNews(token, userstr, "", "", AgentID.ToString(), articles, 0);
        }
        /// <summary>
        /// Sends plain text and skips the account-type check entirely: it always takes the secret
        /// from the first management group and fetches the token with TryGetToken.
        /// </summary>
        public void SendMessage(Context ctx, string message, List<string> users, string AppID, int AgentID)
        {
            UserWeiXinService userWeiXinService = new UserWeiXinService();
            List<WeiXinQyCrop> crops = userWeiXinService.GetCrops(ctx, AppID, Convert.ToInt32(AgentID));
            // No groups for this AppID and AgentID means nothing is sent and nothing is reported.
            if (crops == null || crops.Count == 0)
                return;
            WeiXinQyCrop crop = crops[0];
            //token
            string token = AccessTokenContainer.TryGetToken(AppID, crop.CorpSecret);
            //users
            List<string> weiXinUsers = GetQYWxUserFromUsers(ctx, users, AppID, AgentID);
            if (weiXinUsers == null || weiXinUsers.Count == 0)
                return;
            string userstr = string.Join("|", weiXinUsers.ToArray());
            // Text goes to the pipe-joined user string with the same blank arguments and trailing
            // 0 as the news sends; the result is not kept.
            Kingdee.BOS.QyWeiXin.AdvancedAPIs.Mass.SendText(token, userstr, "", "", AgentID.ToString(), message, 0);
        }
        /// <summary>
        /// 转换成微信中的UserId
        /// </summary>
        /// <param name="users"></param>
        /// <returns></returns>
        public List<string> GetQYWxUserFromUsers(Context ctx, List<string> users, string AppID, int AgentID)
        {
            // "@all" alone is returned as the same list instance, not a copy, and skips the
            // database query.
            if (users.Count == 1 && users[0] == "@all")
                return users;
            List<string> data = new List<string>();
            // An empty input yields a new empty list after a debug log, which every caller above
            // treats as "no recipients".
            if (users.Count == 0)
            {
                Logger.Debug("xuntong", "GetXTUserFromUsers:user count is 0");
                return data;
            }
            // The cardinality helper is sized by the distinct id count, and the same distinct ids
            // are bound to @FUSERID, so duplicates in the input do not repeat in the lookup.
            string inSql = StringUtils.GetSqlWithCardinality(users.Distinct().Count(), "@FUSERID");
            // A map row qualifies when its FACCID equals the AppID, its FBUSSID equals the agent
            // id as text, and its FUSERID appears in the bound id set through the EXISTS subquery
            // on b.FID.
            string sql = " SELECT FOPENID FROM T_BAS_WXuserMap WHERE FACCID=@FACCID and FBUSSID=@FBUSSID and EXISTS (" + inSql + " WHERE b.FID=FUSERID)";
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@FACCID", KDDbType.String, AppID));
            paramList.Add(new SqlParam("@FBUSSID", KDDbType.String, AgentID.ToString()));
            paramList.Add(new SqlParam("@FUSERID", KDDbType.udt_inttable, users.Distinct().ToArray()));
            // Each matching row contributes its FOPENID in reader order; users without a map row
            // are dropped without notice.
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    data.Add(reader.GetString(0));
                }
            }
            return data;
        }

        /// <summary>
        /// 转换成微信中的UserId
        /// </summary>
        /// <param name="users"></param>
        /// <returns></returns>
        public List<string> GetQYWxUserFromUsers(Context ctx, List<string> users, string AppID)
        {
            // Same special cases as the agent-filtered overload: "@all" returned as is, empty
            // input gives an empty list.
            if (users.Count == 1 && users[0] == "@all")
                return users;
            List<string> data = new List<string>();
            if (users.Count == 0)
            {
                Logger.Debug("xuntong", "GetXTUserFromUsers:user count is 0");
                return data;
            }
            string inSql = StringUtils.GetSqlWithCardinality(users.Distinct().Count(), "@FUSERID");
            // Unlike the agent-filtered overload, there is no FBUSSID condition, so map rows under
            // any agent of this account match.
            string sql = " SELECT FOPENID FROM T_BAS_WXuserMap WHERE FACCID=@FACCID and EXISTS (" + inSql + " WHERE b.FID=FUSERID)";
            List<SqlParam> paramList = new List<SqlParam>();
            paramList.Add(new SqlParam("@FACCID", KDDbType.String, AppID));
            paramList.Add(new SqlParam("@FUSERID", KDDbType.udt_inttable, users.Distinct().ToArray()));
            // Output order follows the reader, not the order of the input ids.
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, paramList))
            {
                while (reader.Read())
                {
                    data.Add(reader.GetString(0));
                }
            }
            return data;
        }

        /// <summary>
        /// 是否存在默认应用
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="appId"></param>
        /// <param name="agentId"></param>
        /// <returns></returns>
        public bool HasDefaultAgent(Context ctx, out string appId, out int agentId)
        {
            // Outputs start at empty and -1 so the final check can tell whether any default row
            // was read.
            bool result = false;
            appId = string.Empty;
            agentId = -1;
            string sql = "select b.FACCID,a.FAGENTID from T_BAS_WXOFFICIALAGENT a inner join T_BAS_WXOFFICIALACC b  on b.FID = a.FID where a.FISDEFAULT = '1'";
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                // Every row flagged FISDEFAULT = '1' is read, and each overwrites the previous
                // one, so with several defaults the last row returned wins.
                while (reader.Read())
                {
                    appId = reader.GetString(0);
                    agentId = reader.GetInt32(1);
                }
            }
            // True only when a non-empty account id and an agent id other than -1 were read; a
            // stored agent id of -1 therefore counts as no default.
            if (!Kingdee.BOS.Util.StringUtils.IsEmpty(appId) && agentId != -1)
                result = true;
            return result;
        }
        /// <summary>
        /// 是否存在默认应用
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public bool HasDefaultAgent(Context ctx)
        {
            // Same query and last-row-wins rule as the overload above; the values are only used
            // for the result.
            bool result = false;
            string appId = string.Empty;
            int agentId = -1;
            string sql = "select b.FACCID,a.FAGENTID from T_BAS_WXOFFICIALAGENT a inner join T_BAS_WXOFFICIALACC b  on b.FID = a.FID where a.FISDEFAULT = '1'";
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                // With no default rows, appId stays empty and the method returns false.
                while (reader.Read())
                {
                    appId = reader.GetString(0);
                    agentId = reader.GetInt32(1);
                }
            }
            if (!Kingdee.BOS.Util.StringUtils.IsEmpty(appId) && agentId != -1)
                result = true;
            return result;
        }
        /// <summary>
        /// 日志记录
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="message"></param>
        /// <param name="response"></param>
        private void WriteLogs(Context ctx, MobileMessage message, MobileResponse response)
        {
            // The log form's metadata is loaded on every call, and its BusinessInfo supplies the
            // object type for the new log entry.
            IMetaDataService service = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata meta = service.Load(ctx, "MOB_WXMessageLogs", true) as FormMetadata;
            BusinessInfo info = meta.BusinessInfo;
            DynamicObject bill = new DynamicObject(info.GetDynamicObjectType());
            // The first property of the log object receives a freshly generated GUID string.
            bill[0] = Guid.NewGuid().ToString();
            bill["FTitle"] = message.Title;
            bill["FSourceType"] = message.SourceType;
            bill["FSourceId"] = message.SourceId;
            // Status is copied as it is on the message; the SendNews overloads never set it.
            bill["FStatus"] = message.Status;
            // The remark packs the message fields into one string; it uses UseridList, not Users,
            // so in the overload that builds its own message this slot carries the unset value.
            bill["FRemark"] = string.Format("SourceId:{0},SourceType:{1},title:{2},text:{3},messageurl:{4},picurl:{5},UseridList:{6}", message.SourceId, message.SourceType, message.Title, message.Text, message.MessageUrl, message.PicUrl, message.UseridList);
            bill["FAppId"] = message.AppId;
            bill["FAgentId"] = message.AgentId;
            // Errcode is either the local -1 or the server's errcode widened to long.
            bill["FErrcode"] = response.Errcode;
            bill["FErrMsg"] = response.Errmsg;

            IBusinessDataService service1 = ServiceHelper.GetService<IBusinessDataService>();
            // The entry is saved through the business data service with a null option argument; an
            // exception here propagates back into the caller's try block.
            service1.Save(ctx, new DynamicObject[] { bill }, null);
        }
    }
}

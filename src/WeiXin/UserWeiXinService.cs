/*
 * Reads WeChat official account settings and keeps the binding between WeChat users and ERP users.
 * Every account getter calls GetWXOfficialAccount. That method runs one joined SQL query over
 * accounts, agents and corp rows and folds the flat rows into account objects with nested agents
 * and crops. The single, agent and crop getters then take the first element of that result. The
 * user-mapping methods read and write the BOS_WXUser form through the view, save and delete
 * services, with OQL filters built from escaped values. Menu creation and deletion go to QyService
 * or MpService depending on the account type.
 */
using Kingdee.BOS;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.WeiXin;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Objects.WeiXin;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Kingdee.BOS.App.Core.WeiXin
{
    public class UserWeiXinService : IUserWeiXinService
    {
        private const string FORMID = "BOS_WXOfficialAccount";

        /// <summary>
        /// 获取微信应用信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="AcctID">公众号ID</param>
        /// <returns></returns>
        public WeiXinOfficialAccount GetWXOfficialAccountSingle(Context ctx, string AcctID) {
            // A null agent id adds no agent condition, so this returns the first account whose
            // FACCID matches, or null when none does.
            List<WeiXinOfficialAccount> accts = GetWXOfficialAccount(ctx, AcctID, null);

            if (accts != null && accts.Count > 0) {
                return accts[0];
            }

            return null;
        }

        /// <summary>
        /// 获取所有微信公众号配置信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public List<WeiXinOfficialAccount> GetWXOfficialAccounts(Context ctx)
        {
            // Both filters are null, so the query has no extra conditions and every configured
            // account comes back, one object per distinct FACCID.
            return GetWXOfficialAccount(ctx, null, null);
        }

        /// <summary>
        /// 获取微信应用信息
        /// </summary>
        /// <param name="acctID"></param>
        /// <param name="agentID"></param>
        /// <returns></returns>
        public WeiXinQyAgent GetAgentSingle(Context ctx, string AcctId, int AgentId) {
            List<WeiXinQyAgent> agents = this.GetAgents(ctx, AcctId, AgentId);
            // Takes the first agent of the first matched account and returns null when that list
            // is null or empty.
            if (agents != null && agents.Count > 0) {
                return agents[0];
            }

            return null;
        }

        /// <summary>
        /// 获取微信应用信息
        /// </summary>
        /// <param name="acctID"></param>
        /// <param name="agentID"></param>
        /// <returns></returns>
        public List<WeiXinQyAgent> GetAgents(Context ctx, string AcctId, int AgentId)
        {
            // The int is always turned into filter text, so an AgentId of 0 still filters on
            // b.FAGENTID = 0 and does not mean "any agent". Only the first matched account's
            // agents are returned.
            List<WeiXinOfficialAccount> accts = GetWXOfficialAccount(ctx, AcctId, AgentId.ToString());

            if (accts != null && accts.Count > 0)
            {
                List<WeiXinQyAgent> agents = accts[0].QyAgents;

                return agents;
            }

            return null;
        }
        /// <summary>
        /// 获取appCrop
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="AcctID"></param>
        /// <param name="AgentId"></param>
        /// <returns></returns>
        public List<WeiXinQyCrop> GetCrops(Context ctx, string AcctId, int AgentId)
        {
            // Uses the same account and agent filter as GetAgents, then returns the crops of the
            // first agent only. It returns null when either the account or the agent level is
            // empty.
            List<WeiXinOfficialAccount> accts = GetWXOfficialAccount(ctx, AcctId, AgentId.ToString());

            if (accts != null && accts.Count > 0)
            {
                List<WeiXinQyAgent> agents = accts[0].QyAgents;

                if (agents != null && agents.Count > 0)
                {
                    List<WeiXinQyCrop> crops = agents[0].Crops;

                    return crops;
                }
            }

            return null;
        }

        /// <summary>
        /// 根据微信UserOpenID获取ERP的对应的本地库ID
        /// </summary>
        /// <param name="weiXinUserMapping"></param>
        /// <returns></returns>
        public string GetWXUserMapByOpenId(Context ctx, WeiXinUserMapping weiXinUserMapping)
        {
            // Stays empty when AppID or OpenID is blank or no row matches, so callers must test
            // for an empty string, not null.
            string strUserID = string.Empty;

            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(weiXinUserMapping.AppID) &&
                !ObjectUtils.IsNullOrEmptyOrWhiteSpace(weiXinUserMapping.OpenID))
            {
                //查询数据库
                IMetaDataService metaSvr = ServiceHelper.GetService<IMetaDataService>();
                FormMetadata metaData = metaSvr.Load(ctx, "BOS_WXUser") as FormMetadata;
                BusinessInfo businessInfo = metaData.BusinessInfo;
                IViewService viewSvr = ServiceHelper.GetService<IViewService>();
                List<SelectorItemInfo> seleItems = new List<SelectorItemInfo>();
                StringBuilder sb = new StringBuilder();
                // Both values pass through EscapeFilterValue, so a quote inside them is doubled.
                // For example, an OpenID of ab'c becomes 'ab''c' in the filter and the literal
                // stays closed.
                sb.Append($" FAccID = '{WeiXinUtils.EscapeFilterValue(weiXinUserMapping.AppID)}' and FOpenID='{WeiXinUtils.EscapeFilterValue(weiXinUserMapping.OpenID)}'");
                // Only FUserId is requested, and it is the only field read from the result.
                seleItems.Add(new SelectorItemInfo("FUserId"));
                DynamicObject[] weiXinUserMap = viewSvr.Load(ctx, businessInfo, seleItems, new OQLFilter()
                    {
                        new OQLFilterHeadEntityItem() { FilterString=sb.ToString()}
                    });
                if (weiXinUserMap != null && weiXinUserMap.Length > 0)
                {
                    // When several rows match, the first row returned by the view service wins.
                    DynamicObject dym = weiXinUserMap[0];

                    strUserID = Convert.ToString(dym["FUserId"]);
                }
            }

            return strUserID;
        }

        /// <summary>
        /// 根据ERP用户ID获取微信OpenID
        /// </summary>
        /// <param name="weiXinUserMapping"></param>
        /// <returns></returns>
        public string GetWXUserMapByUserId(Context ctx, WeiXinUserMapping weiXinUserMapping)
        {
            string strOpenID = string.Empty;

            // Reverse of GetWXUserMapByOpenId: same form and account filter, but keyed by UserID
            // and returning FOpenID. The result is an empty string on blank input or no match.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(weiXinUserMapping.AppID) &&
                !ObjectUtils.IsNullOrEmptyOrWhiteSpace(weiXinUserMapping.UserID))
            {
                //查询数据库
                IMetaDataService metaSvr = ServiceHelper.GetService<IMetaDataService>();
                FormMetadata metaData = metaSvr.Load(ctx, "BOS_WXUser") as FormMetadata;
                BusinessInfo businessInfo = metaData.BusinessInfo;
                IViewService viewSvr = ServiceHelper.GetService<IViewService>();
                List<SelectorItemInfo> seleItems = new List<SelectorItemInfo>();
                StringBuilder sb = new StringBuilder();
                sb.Append($" FAccID = '{WeiXinUtils.EscapeFilterValue(weiXinUserMapping.AppID)}' and FUserID='{WeiXinUtils.EscapeFilterValue(weiXinUserMapping.UserID)}'");
                seleItems.Add(new SelectorItemInfo("FOpenID"));

                DynamicObject[] weiXinUserMap = viewSvr.Load(ctx, businessInfo, seleItems, new OQLFilter()
                    {
                        new OQLFilterHeadEntityItem() { FilterString=sb.ToString()}
                    });
                if (weiXinUserMap != null && weiXinUserMap.Length > 0)
                {
                    DynamicObject dym = weiXinUserMap[0];

                    strOpenID = Convert.ToString(dym["FOpenID"]);
                }
            }

            return strOpenID;
        }

        /// <summary>
        /// 获取微信对应的ERP账户动态对象
        /// </summary>
        private DynamicObject[] GetWXUserMapDym(Context ctx, WeiXinUserMapping weiXinUserMapping)
        {
            // Stays null, not an empty array, when AppID or OpenID is blank, which is why callers
            // check for null as well as count.
            DynamicObject[] weiXinUserMap = null;

            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(weiXinUserMapping.AppID) &&
               !ObjectUtils.IsNullOrEmptyOrWhiteSpace(weiXinUserMapping.OpenID))
            {
                //查询数据库
                IMetaDataService metaSvr = ServiceHelper.GetService<IMetaDataService>();
                FormMetadata metaData = metaSvr.Load(ctx, "BOS_WXUser") as FormMetadata;
                BusinessInfo businessInfo = metaData.BusinessInfo;
                IViewService viewSvr = ServiceHelper.GetService<IViewService>();
                StringBuilder sb = new StringBuilder();
                sb.Append($" FAccID = '{WeiXinUtils.EscapeFilterValue(weiXinUserMapping.AppID)}' and FOpenID='{WeiXinUtils.EscapeFilterValue(weiXinUserMapping.OpenID)}'");

                // For enterprise WeChat accounts the agent id in FBussId is part of the key, so
                // one OpenID can have a separate binding per agent. Other account types match on
                // account and OpenID only.
                switch (weiXinUserMapping.OfficialAccType)
                {
                    case WeiXinOfficialAccountType.OA_QyWeiXin:
                        {
                            sb.Append($" and FBussId='{WeiXinUtils.EscapeFilterValue(weiXinUserMapping.AgentID)}'");
                            break;
                        }
                    default:
                        break;
                }

                // No selector list is passed here, unlike the lookup methods. The returned object
                // is the one SaveWXUserMapping changes and saves back.
                weiXinUserMap = viewSvr.Load(ctx, businessInfo, null, new OQLFilter()
                    {
                        new OQLFilterHeadEntityItem() { FilterString=sb.ToString()}
                    });
            }

            return weiXinUserMap;
        }

        /// <summary>
        /// 获取微信对应的ERP账户动态对象-删除用
        /// </summary>
        private DynamicObject[] GetWXUserMapDymByDele(Context ctx, WeiXinUserMapping weiXinUserMapping)
        {
            DynamicObject[] weiXinUserMap = null;

            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(weiXinUserMapping.AppID) &&
               !ObjectUtils.IsNullOrEmptyOrWhiteSpace(weiXinUserMapping.OpenID))
            {
                //查询数据库
                IMetaDataService metaSvr = ServiceHelper.GetService<IMetaDataService>();
                FormMetadata metaData = metaSvr.Load(ctx, "BOS_WXUser") as FormMetadata;
                BusinessInfo businessInfo = metaData.BusinessInfo;
                IViewService viewSvr = ServiceHelper.GetService<IViewService>();
                StringBuilder sb = new StringBuilder();
                // Unlike GetWXUserMapDym, UserID must also match, so a delete only removes the
                // binding of this OpenID to this ERP user. A null UserID turns into an empty
                // literal through EscapeFilterValue.
                sb.Append($" FAccID = '{WeiXinUtils.EscapeFilterValue(weiXinUserMapping.AppID)}' and FOpenID='{WeiXinUtils.EscapeFilterValue(weiXinUserMapping.OpenID)}' and FUserId='{WeiXinUtils.EscapeFilterValue(weiXinUserMapping.UserID)}'");

                switch (weiXinUserMapping.OfficialAccType)
                {
                    case WeiXinOfficialAccountType.OA_QyWeiXin:
                        {
                            sb.Append($" and FBussId='{WeiXinUtils.EscapeFilterValue(weiXinUserMapping.AgentID)}'");
                            break;
                        }
                    default:
                        break;
                }

                weiXinUserMap = viewSvr.Load(ctx, businessInfo, null, new OQLFilter()
                    {
                        new OQLFilterHeadEntityItem() { FilterString=sb.ToString()}
                    });
            }

            return weiXinUserMap;
        }

        /// <summary>
        /// 保持微信用户绑定关系
        /// </summary>
        /// <returns></returns>
        public IOperationResult SaveWXUserMapping(Context ctx, WeiXinUserMapping weiXinUserMapping)
        {
            IMetaDataService metaSvr = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata metaData = metaSvr.Load(ctx, "BOS_WXUser") as FormMetadata;
            BusinessInfo businessInfo = metaData.BusinessInfo;
            // Starts as a new mapping object and is replaced below by an existing row when one is
            // found, so the save updates that row instead of adding a second binding.
            DynamicObject weiXinUserMap = new DynamicObject(businessInfo.GetDynamicObjectType());
            DynamicObject[] userMap = this.GetWXUserMapDym(ctx, weiXinUserMapping);
            //微信存在绑定关系修改
            if (userMap != null && userMap.Count() > 0)
            {
                // Reuses the existing binding for the same account, OpenID and (for enterprise
                // WeChat) agent. Saving again with a different UserID therefore rebinds the OpenID
                // instead of creating a new row.
                weiXinUserMap = userMap[0];
            }
            weiXinUserMap["FOpenID"] = weiXinUserMapping.OpenID;
            weiXinUserMap["FUserId"] = weiXinUserMapping.UserID;
            weiXinUserMap["FAccID"] = weiXinUserMapping.AppID;
            // FBussId is written only for enterprise WeChat accounts, matching the extra key
            // condition used in GetWXUserMapDym.
            switch (weiXinUserMapping.OfficialAccType)
            {
                case WeiXinOfficialAccountType.OA_QyWeiXin:
                    {
                        weiXinUserMap["FBussId"] = weiXinUserMapping.AgentID;
                        break;
                    }
                default:
                    break;
            }

            ISaveService saveSvr = ServiceHelper.GetService<ISaveService>();
            // Saves the single object through the "Save" operation and passes its result back
            // unchanged, failures included.
            IOperationResult result = saveSvr.Save(ctx, businessInfo, new DynamicObject[] { weiXinUserMap }, null, "Save");

            //if login WXUser is null, login it
            this.ResetWXContex(ctx, weiXinUserMapping);

            return result;
        }
        /// <summary>
        /// login WXUser is null, login it
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="weiXinUserMapping"></param>
        private void ResetWXContex(Context ctx, WeiXinUserMapping weiXinUserMapping)
        {
            try
            {
                // Fills WXApp only when it is empty and the current user is not the administrator,
                // so a WeChat context that is already set is never replaced. The mapping instance
                // itself is stored, so setting AccType also changes the caller's object.
                if (ObjectUtils.IsNullOrEmpty(ctx.WXApp) && ctx.UserId != FormConst.AdministratorID)
                {
                    ctx.WXApp = weiXinUserMapping;
                    ctx.WXApp.AccType = weiXinUserMapping.OfficialAccType;
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged, so a failure here does not stop
                // SaveWXUserMapping from returning the save result.
                Kingdee.BOS.Log.Logger.Info("BOS SaveWXUserMapping", e.Message);
            }
        }

        /// <summary>
        /// 删除微信用户绑定关系
        /// </summary>
        /// <returns></returns>
        public IOperationResult DeleteWXUserMapping(Context ctx, WeiXinUserMapping weiXinUserMapping)
        {
            IMetaDataService metaSvr = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata metaData = metaSvr.Load(ctx, "BOS_WXUser") as FormMetadata;
            BusinessInfo businessInfo = metaData.BusinessInfo;
            // Stays null when no matching binding exists, so callers get null rather than an empty
            // operation result.
            IOperationResult result = null;

            // Deletion uses the stricter lookup, which also requires UserID to match.
            DynamicObject[] weiXinUserMap = this.GetWXUserMapDymByDele(ctx, weiXinUserMapping);
            //微信存在绑定关系修改
            if (weiXinUserMap != null && weiXinUserMap.Count() > 0)
            {
                DynamicObject weiXinMapObj = weiXinUserMap[0];
                IDeleteService delSvr = ServiceHelper.GetService<IDeleteService>();
                // Deletes only the first match, by its primary key Id; any further matching rows
                // are left in place.
                result = delSvr.Delete(ctx, businessInfo, new object[] { weiXinMapObj["Id"] }, null, "");
            }

            return result;
        }

        public KDWeiXinResult CreateMenu(Context ctx, WeiXinOfficialAccount account, int agentId)
        {
            KDWeiXinResult menuResult = new KDWeiXinResult();

            // Enterprise WeChat and OA_Standard accounts go to QyService with the agent id. Every
            // other type goes to MpService, which is not given agentId.
            if (account.OfficialAccType == WeiXinOfficialAccountType.OA_QyWeiXin ||
                account.OfficialAccType == WeiXinOfficialAccountType.OA_Standard)
            {
                menuResult = QyService.CreateMenu(ctx, account, agentId);
            }
            else
            {
                menuResult = MpService.CreateMenu(ctx, account, false);
            }
            return menuResult;
        }

        /// <summary>
        /// 删除当前微信服务下所有菜单配置（可通过从微信公众平台查看微信公众平台删除效果）
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="account"></param>
        /// <param name="agentId"></param>
        /// <returns></returns>
        public KDWeiXinResult DeleteAllMenus(Context ctx, WeiXinOfficialAccount account, int agentId)
        {
            KDWeiXinResult menuResult = new KDWeiXinResult();

            // Uses the same dispatch as CreateMenu: QyService gets the agent id, while MpService
            // deletes by account alone.
            if (account.OfficialAccType == WeiXinOfficialAccountType.OA_QyWeiXin ||
                account.OfficialAccType == WeiXinOfficialAccountType.OA_Standard)
            {
                menuResult = QyService.DeleteAllMenus(account, agentId);
            }
            else
            {
                menuResult = MpService.DeleteAllMenus(account);
            }
            return menuResult;
        }

        /*几种情况
         AccId:不为空，AgentID为空-微信查询
         全部为空-- 登录查询所有微信公众号
         一定有AccID,AgentID->选择应用菜单/应用菜单
       */

        /// <summary>
        /// 查询原子微信账户信息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="AccID"></param>
        /// <param name="AgentID"></param>
        /// <returns></returns>
        private static List<WeiXinOfficialAccount> GetWXOfficialAccount(Context ctx, string AccID, string AgentID)
        {
            // Left joins keep accounts that have no agents or corps; such an account still gives
            // one row, with null agent and corp columns.
            StringBuilder sqlBuilder = new StringBuilder();
            sqlBuilder.AppendLine("  select a.fid,a.fnumber,a.fname,a.fofficialacctype,a.faccid,a.fsecret,a.fuseweixinfile,b.fentryid,b.fagentname,b.fagentid,b.fagentsecret,b.fisdefault,c.fdetailid,c.fcorpname,c.fcorpsecret from T_BAS_WXOFFICIALACC a ");
            sqlBuilder.AppendLine("  left join T_BAS_WXOFFICIALAGENT b ");
            sqlBuilder.AppendLine("  on a.FID = b.FID ");
            sqlBuilder.AppendLine("  left join T_BAS_WXOFFICIALCORP c on b.FENTRYID = c.FENTRYID");

            string strWhere = "1=1 ";
            List<SqlParam> sqlParams = new List<SqlParam>();
            //账户ID
            if (AccID != null && AccID.Length > 0)
            {
                strWhere = strWhere + " And a.FACCID = @AccID";
                // The account id is sent as a parameter instead of being placed in the SQL text.
                sqlParams.Add(new SqlParam("@AccID", KDDbType.String, AccID));
            }
            //应用ID
            if (AgentID != null && AgentID.Length > 0)
            {
                // This condition is on the joined agent table, so an account with no agent of this
                // id is dropped from the result entirely.
                strWhere = strWhere + " And b.FAGENTID = " + AgentID;
            }
            if (strWhere.Length > 0)
            {
                sqlBuilder.AppendLine("  where " + strWhere);
            }

            // Runs with the parameters gathered above; the account parameter is the only one,
            // added only when AccID is given.
            DynamicObjectCollection datasource = DBUtils.ExecuteDynamicObject(ctx, sqlBuilder.ToString(), null, null, CommandType.Text, sqlParams.ToArray());
            List<WeiXinOfficialAccount> accts = new List<WeiXinOfficialAccount>();

            if (datasource.Count > 0)
            {
                for (int index = 0; index < datasource.Count; index++)
                {
                    DynamicObject acct = datasource[index];
                    // The first pass creates one account per distinct FACCID, because the joins
                    // repeat the account columns on every agent and corp row. For example, an
                    // account with two agents gives two rows but one object.
                    if (accts.Count(x => x.AppId == acct["FACCID"].ToString()) == 0)
                    {
                        WeiXinOfficialAccount item = new WeiXinOfficialAccount();
                        item.Number = acct["FNUMBER"].ToString();//账户代码
                        item.Name = acct["FNAME"].ToString();//账户名称
                        string strOfficialAccType = acct["FOFFICIALACCTYPE"].ToString();
                        WeiXinOfficialAccountType accType = WeiXinOfficialAccountType.OA_QyWeiXin;
                        Enum.TryParse(strOfficialAccType, out accType);
                        item.OfficialAccType = accType;//账户类型
                        item.AppId = acct["FACCID"].ToString();//公众号Id
                        // Only the stored text "1" counts as true; any other value means false.
                        item.UseWeiXinFile = acct["FUSEWEIXINFILE"].ToString() == "1" ? true : false;//是否使用微信文件下载

                        accts.Add(item);
                    }
                }

                // The second pass goes over the same rows again and attaches each row's agent,
                // crop or secret to the account object with the same FACCID.
                for (int index = 0; index < datasource.Count; index++)
                {
                    DynamicObject acct = datasource[index];
                    string strOfficialAccType = acct["FOFFICIALACCTYPE"].ToString();
                    WeiXinOfficialAccountType accType = WeiXinOfficialAccountType.OA_QyWeiXin;
                    Enum.TryParse(strOfficialAccType, out accType);
                    foreach (WeiXinOfficialAccount item in accts)
                    {
                        if (item.AppId == acct["FACCID"].ToString())
                        {
                            // Each enterprise WeChat row with an agent id and corp secret adds its
                            // own agent carrying one crop. An agent joined to two corp rows
                            // therefore shows up as two agent objects.
                            if (accType == WeiXinOfficialAccountType.OA_QyWeiXin)
                            {
                                WeiXinQyAgent agent = new WeiXinQyAgent();
                                if (acct["FAGENTID"] != null && acct["FCORPSECRET"] != null)
                                {
                                    agent.AgentName = acct["FAGENTNAME"].ToString();
                                    agent.AgentId = Convert.ToInt32(acct["FAGENTID"]);
                                    WeiXinQyCrop crop = new WeiXinQyCrop();
                                    crop.CropName = acct["FCORPNAME"].ToString();
                                    crop.CorpSecret = acct["FCORPSECRET"].ToString();

                                    agent.Crops.Add(crop);

                                    item.QyAgents.Add(agent);
                                }
                            }
                            else if (accType == WeiXinOfficialAccountType.OA_Standard)
                            {
                                // OA_Standard rows keep the agent's own secret and no crop.
                                WeiXinQyAgent agent = new WeiXinQyAgent();
                                if (acct["FAGENTID"] != null && acct["FAGENTSECRET"] != null)
                                {
                                    agent.AgentName = acct["FAGENTNAME"].ToString();
                                    agent.AgentId = Convert.ToInt32(acct["FAGENTID"]);
                                    agent.AgentSecret = acct["FAGENTSECRET"].ToString();

                                    item.QyAgents.Add(agent);
                                }
                            }
                            else
                            {
                                // Other account types store FSECRET as the app secret; repeated
                                // rows of the same account just set the same value again.
                                item.AppSecret = acct["FSECRET"].ToString();
                            }
                        }
                    }
                }
            }
            return accts;
        }
    }
}

/*
 * Builds a WeChat enterprise-account menu for one application, chosen by agentId, from stored menu
 * rows and pushes it to WeChat, or deletes that application's menu. Each public method first calls
 * GetCropSecret to pick the secret that, together with the account's AppId, obtains the enterprise
 * access token. If that lookup reports a negative Resultcode, its result is returned at once and
 * WeChat is not called. Otherwise the same result object is filled from WeChat's errcode and
 * errmsg, and a thrown exception becomes code -1 with its message.
 */
using Kingdee.BOS.Core.Objects.WeiXin;
using Kingdee.BOS.QyWeiXin.CommonAPIs;
using Kingdee.BOS.QyWeiXin.Entities.Menu;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using WeiXinButtonGroup = Kingdee.BOS.QyWeiXin.Entities.Menu.ButtonGroup;
using Kingdee.BOS.WeiXin.Core.Entities;

namespace Kingdee.BOS.App.Core.WeiXin
{
    /// <summary>
    /// 微信企业号业务服务类
    /// </summary>
    public static class QyService
    {
        /// <summary>
        /// 创建菜单
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        public static KDWeiXinResult CreateMenu(Context ctx, WeiXinOfficialAccount account, int agentId)
        {
            KDWeiXinResult result = new KDWeiXinResult();

            string cropSecret = "";
            // result is replaced by GetCropSecret's result, so its success state is carried
            // forward and later overwritten by the API reply.
            result = GetCropSecret(account, agentId, out cropSecret);
            if (result.Resultcode < 0)
                return result;

            WeiXinButtonGroup buttonGroup = new WeiXinButtonGroup();
            // The group is built before the try, so an exception while reading or parsing menu
            // rows is not turned into code -1.
            buttonGroup = LoadButtonGroup(ctx, account, agentId);

            try
            {
                // The token is requested with the AppId and the secret chosen for this agent, and
                // the create call targets the same agentId that the rows were loaded with.
                string token = AccessTokenContainer.TryGetQyToken(account.AppId, cropSecret);
                WxJsonResult wxresult = CommonApi.CreateMenu(token,agentId, buttonGroup);

                result.Resultcode = (int)wxresult.errcode;
                result.Message = wxresult.errmsg;
            }
            catch (Exception ex)
            {
                result.Resultcode = -1;
                result.Message = string.Format(ResManager.LoadKDString("调用微信API出错：{0}", "002002030028606", SubSystemType.BOS), ex.Message);
            }
            return result;
        }

        /// <summary>
        /// 删除所有菜单
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public static KDWeiXinResult DeleteAllMenus(WeiXinOfficialAccount account, int agentId)
        {
            KDWeiXinResult result = new KDWeiXinResult();

            string cropSecret = "";
            result = GetCropSecret(account, agentId, out cropSecret);
            if (result.Resultcode < 0)
                return result;

            try
            {
                string token = AccessTokenContainer.TryGetQyToken(account.AppId, cropSecret);
                // DeleteMenu is given agentId, so the request names this one application.
                WxJsonResult wxresult = CommonApi.DeleteMenu(token, agentId);

                result.Resultcode = (int)wxresult.errcode;
                result.Message = wxresult.errmsg;
            }
            catch (Exception ex)
            {
                result.Resultcode = -1;
                result.Message = string.Format(ResManager.LoadKDString("调用微信API出错：{0}", "002002030028606", SubSystemType.BOS), ex.Message);
            }
            return result;
        }

        #region private method
        /// <summary>
        /// 根据开发模式和AgentId获取调用API需要使用的密钥
        /// </summary>
        /// <param name="account"></param>
        /// <param name="agentId"></param>
        /// <param name="cropSecret"></param>
        /// <returns></returns>
        private static KDWeiXinResult GetCropSecret(WeiXinOfficialAccount account, int agentId, out string cropSecret)
        {
            // Every failure sets Resultcode to -1 with a localized message naming the account,
            // which callers detect with < 0; on success the result is returned as constructed.
            KDWeiXinResult result = new KDWeiXinResult();
            cropSecret = "";
            if (account.QyAgents.Count <= 0)
            {
                result.Resultcode = -1;
                result.Message = string.Format(ResManager.LoadKDString("企业号下【{0}】不存在任何应用，无法创建菜单，请检查微信公共号配置！", "002002030028607", SubSystemType.BOS), account.Name);
                return result;
            }
            // The first configured application whose AgentId equals agentId is used; if none
            // matches, this is an error and there is no fallback to another application.
            WeiXinQyAgent agent = (from p in account.QyAgents where p.AgentId == agentId select p).FirstOrDefault();
            if (agent == null)
            {
                result.Resultcode = -1;
                result.Message = string.Format(ResManager.LoadKDString("企业号下【{0}】不存在ID为【{1}】的应用，无法创建菜单，请检查微信公共号配置！", "002002030028608", SubSystemType.BOS), account.Name, agentId);
                return result;
            }

            // The secret depends on the account type: a Synchro account uses the application's own
            // AgentSecret, and an Independent account uses the CorpSecret of the application's
            // first management group. Example: an Independent account whose agent has groups [G1,
            // G2] gets G1's CorpSecret.
            if (account.OfficialAccType == WeiXinOfficialAccountType.Synchro)
            {
                cropSecret = agent.AgentSecret;
            }
            if (account.OfficialAccType == WeiXinOfficialAccountType.Independent)
            {
                // An Independent account needs at least one management group; the empty-list check
                // and the null-first-entry check return the same message.
                if (agent.Crops.Count <= 0)
                {
                    result.Resultcode = -1;
                    result.Message = string.Format(ResManager.LoadKDString("企业号下【{0}】的应用【{1}】不存在任何管理组，无法创建菜单，请检查微信公共号配置！", "002002030028609", SubSystemType.BOS), account.Name, agent.AgentName);
                    return result;
                }
                WeiXinQyCrop crop = (from p in agent.Crops select p).FirstOrDefault();
                if (crop == null)
                {
                    result.Resultcode = -1;
                    result.Message = string.Format(ResManager.LoadKDString("企业号下【{0}】的应用【{1}】不存在任何管理组，无法创建菜单，请检查微信公共号配置！", "002002030028609", SubSystemType.BOS), account.Name, agent.AgentName);
                    return result;
                }
                cropSecret = (from p in agent.Crops select p).FirstOrDefault().CorpSecret;
            }
            return result;
        }

        /// <summary>
        /// 加载按钮组数据
        /// </summary>
        /// <param name="woa"></param>
        /// <returns></returns>
        private static WeiXinButtonGroup LoadButtonGroup(Context ctx, WeiXinOfficialAccount woa, int agentId)
        {
            // Rows fetched with this agentId are shaped the same way as for the service account:
            // top-level menus (ParentMenu 0) keyed by Id, and children grouped by ParentMenu;
            // unparsable rows are skipped.
            DynamicObject[] menus = WeiXinUtils.GetMenusFromDB(ctx, woa, agentId);
            Dictionary<long, WeiXinMenu> level1 = new Dictionary<long, WeiXinMenu>();
            Dictionary<long, List<WeiXinMenu>> level2 = new Dictionary<long, List<WeiXinMenu>>();
            foreach (var menu in menus)
            {
                WeiXinMenu newMenu;
                if (WeiXinUtils.TryParse(menu, out newMenu))
                {
                    if (newMenu.ParentMenu == 0)
                    {
                        level1[newMenu.Id] = newMenu;
                    }
                    else
                    {
                        if (!level2.ContainsKey(newMenu.ParentMenu))
                        {
                            level2[newMenu.ParentMenu] = new List<WeiXinMenu>();
                        }
                        level2[newMenu.ParentMenu].Add(newMenu);
                    }
                }
            }

            var orderedLevel1 = new Dictionary<long, WeiXinMenu>();
            if (level1 != null && level1.Count > 0)
            {
                // Ordering the top-level menus by Seq here fixes the button order that is sent to
                // WeChat.
                orderedLevel1 = level1.OrderBy(p => p.Value.Seq).ToDictionary(k => k.Key, v => v.Value);//按Seq排序
            }

            WeiXinButtonGroup buttonGroup = new WeiXinButtonGroup();
            foreach (var level1menu in orderedLevel1)
            {
                WeiXinMenu parentMenu = level1menu.Value;
                // A menu with children becomes a SubButton holding only its name and its
                // Seq-ordered children as view buttons; a childless menu becomes a view button
                // with its own Url; children of unknown parents are left out. Example: X (Seq 1)
                // with child y, plus Z (Seq 0) with no children, give [Z, X{y}].
                if (level2.ContainsKey(level1menu.Key))//该级菜单存在子菜单
                {
                    SubButton submenu = new SubButton() { name = parentMenu.Name };
                    if (level2[level1menu.Key] != null && level2[level1menu.Key].Count > 0)
                    {
                        //添加该菜单下的子菜单
                        List<WeiXinMenu> childMenus = level2[level1menu.Key].OrderBy(p => p.Seq).ToList();
                        foreach (var m in childMenus)
                        {
                            submenu.sub_button.Add(new SingleViewButton() { name = m.Name, url = m.Url });
                        }
                    }
                    buttonGroup.button.Add(submenu);//把该菜单添加到button集合中
                    continue;
                }
                buttonGroup.button.Add(new SingleViewButton() { name = parentMenu.Name, url = parentMenu.Url });
            }
            return buttonGroup;
        }
        #endregion
    }
}

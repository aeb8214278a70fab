/*
 * Builds a WeChat service-account custom menu from menu rows stored in the database and pushes it
 * to WeChat, or deletes the account's menu there. CreateMenu can start from the menu WeChat
 * currently holds, appends the buttons built by LoadButtonGroup, and sends the whole group with a
 * token obtained from the account's AppId and AppSecret. Both public methods copy WeChat's errcode
 * and errmsg into a KDWeiXinResult. An exception thrown while getting the token or calling the API
 * becomes code -1 with the exception text.
 */
using Kingdee.BOS.Core.Objects.WeiXin;
using Kingdee.BOS.MpWeiXin.CommonAPIs;
using Kingdee.BOS.MpWeiXin.Entities;
using Kingdee.BOS.MpWeiXin.Entities.Menu;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Kingdee.BOS.App.Core.WeiXin
{
    /// <summary>
    /// 微信服务号业务服务类
    /// </summary>
    public static class MpService
    {
        /// <summary>
        /// 创建菜单
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="account"></param>
        /// <param name="RetainExist">是否保留自定义菜单</param>
        /// <returns></returns>
        public static KDWeiXinResult CreateMenu(Context ctx, WeiXinOfficialAccount account, bool RetainExist = false)
        {
            KDWeiXinResult result = new KDWeiXinResult();
            ButtonGroup buttonGroup = new ButtonGroup();
            // When RetainExist is true, the menu WeChat already holds becomes the base, so stored
            // buttons are added after the existing ones instead of replacing them; if GetMenu
            // returns null, the empty group is kept.
            if (RetainExist)
            {
                string token1 = AccessTokenContainer.TryGetToken(account.AppId, account.AppSecret);
                GetMenuResult menu = CommonApi.GetMenu(token1);
                if (menu != null)
                {
                    buttonGroup = menu.menu;
                }
            }

            ButtonGroup newButtons = LoadButtonGroup(ctx, account);
            buttonGroup.button.AddRange(newButtons.button);//把数据库中新创建的菜单添加到已有菜单中

            try
            {
                // Only the token lookup and the create call sit inside the try, so a WeChat error
                // reply comes back through errcode while a thrown exception becomes Resultcode -1.
                string token = AccessTokenContainer.TryGetToken(account.AppId, account.AppSecret);
                WxJsonResult wxresult = CommonApi.CreateMenu(token, buttonGroup);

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
        public static KDWeiXinResult DeleteAllMenus(WeiXinOfficialAccount account)
        {
            KDWeiXinResult result = new KDWeiXinResult();
            try
            {
                string token = AccessTokenContainer.TryGetToken(account.AppId, account.AppSecret);
                // DeleteMenu takes only the token, so no single menu or button is selected here;
                // the reply codes are copied unchanged into the result.
                WxJsonResult wxresult = CommonApi.DeleteMenu(token);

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
        /// 加载按钮组数据
        /// </summary>
        /// <param name="woa"></param>
        /// <returns></returns>
        private static ButtonGroup LoadButtonGroup(Context ctx, WeiXinOfficialAccount woa)
        {
            // Rows are split into top-level menus (ParentMenu 0), keyed by Id in level1, and child
            // menus grouped under their ParentMenu Id in level2; rows that TryParse rejects are
            // dropped, and a repeated top-level Id keeps the last row.
            DynamicObject[] menus = WeiXinUtils.GetMenusFromDB(ctx, woa, -1);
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
                // Top-level entries are re-added in ascending Seq so that the button list built
                // below follows Seq order.
                orderedLevel1 = level1.OrderBy(p => p.Value.Seq).ToDictionary(k => k.Key, v => v.Value);//按Seq排序
            }

            ButtonGroup buttonGroup = new ButtonGroup();
            // A top-level menu with children becomes a SubButton that holds only its name plus its
            // children as view buttons ordered by Seq; a menu without children becomes a view
            // button with its own Url. Children whose ParentMenu matches no top-level Id are never
            // emitted. Example: A (Seq 2, no children) and B (Seq 1) with children c (Seq 5) and d
            // (Seq 3) give [B{d, c}, A].
            foreach (var level1menu in orderedLevel1)
            {
                WeiXinMenu parentMenu = level1menu.Value;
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
    }
}

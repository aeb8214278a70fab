/*
 * Publishes an enterprise WeChat application menu through a remote menu-create endpoint.
 * CreateMenu describes the corporation as a corp-config account. LoadButtonGroup reads that
 * application's menu rows from the database and shapes them into a two-level button tree, which is
 * then serialized and posted. Top-level entries with children become submenus; those without
 * children become plain link buttons.
 */
using Kingdee.BOS.App.Core.WeiXin;
using Kingdee.BOS.Contracts.LaiJie100;
using Kingdee.BOS.Core.Objects.WeiXin;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDHttpUtility;
using Kingdee.BOS.Log;
using Kingdee.BOS.QyWeiXin.Entities.Menu;
using Kingdee.BOS.Util;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.App.Core.LianJie100
{
    /// <summary>
    /// 连接服务
    /// </summary>
    public class LianJie100Service : ILianJie100Service
    {
        /// <summary>
        /// 创建菜单
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="corpid"></param>
        /// <param name="agentId"></param>
        public void CreateMenu(Context ctx, string corpid,int agentId)
        {
            // The endpoint carries the client credentials, the corporation id and the agent id as
            // query parameters.
            string url = "https://cloud.vendor.example/openapi/lianjie100/menu/create?client_id={0}&client_secret={1}&corpid={2}&agentid={3}";
            url = string.Format(url, "YOUR_CLIENT_ID", "YOUR_CLIENT_SECRET", corpid, agentId);

            ButtonGroup group = new ButtonGroup();
            WeiXinOfficialAccount woa = new WeiXinOfficialAccount();

            // The corporation id and account type set here are what LoadButtonGroup passes to the
            // menu query, together with the agent id.
            woa.AppId = corpid;
            woa.OfficialAccType = WeiXinOfficialAccountType.CorpConfig;
           
            group = LoadButtonGroup(ctx, woa, agentId);
            string data = KDObjectConverter.SerializeObject(group);
            RequestUtility.HttpPost(url, null, data, null, 1000);
        }

        /// <summary>
        /// 加载菜单。
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="woa"></param>
        /// <param name="agentId"></param>
        /// <returns></returns>
        private static ButtonGroup LoadButtonGroup(Context ctx, WeiXinOfficialAccount woa, int agentId)
        {
            var menuList = WeiXinUtils.GetMenusFromDB(ctx, woa, agentId);

            Dictionary<long, WeiXinMenu> firstLevels = new Dictionary<long, WeiXinMenu>();
            Dictionary<long, List<WeiXinMenu>> second = new Dictionary<long, List<WeiXinMenu>>();

            WeiXinMenu menu;
            // Rows that fail to parse are skipped. A parent of 0 marks a top-level menu, stored by
            // its own id, and a repeated id keeps the last row. Every other row is filed in a list
            // under its parent id, so a child whose parent is not a top-level menu is never
            // emitted.
            foreach (var row in menuList)
            {
                if (WeiXinUtils.TryParse(row, out menu))
                {
                    if (menu.ParentMenu == 0) //一级菜单
                    {
                        firstLevels[menu.Id] = menu;
                    }
                    else //二级菜单
                    {
                        if (!second.ContainsKey(menu.ParentMenu))
                        {
                            second[menu.ParentMenu] = new List<WeiXinMenu>();
                        }
                        second[menu.ParentMenu].Add(menu);
                    }
                }
            }

            //排序
            var firstLevelOrdered = new Dictionary<long, WeiXinMenu>();
            if (firstLevels != null && firstLevels.Count > 0)
            {
                // Top-level menus are re-ordered by Seq, so Seq values 3, 1, 2 come out as 1, 2,
                // 3. Children are ordered the same way further down.
                firstLevelOrdered = firstLevels.OrderBy(p => p.Value.Seq).ToDictionary(k => k.Key, v => v.Value);
            }
            ButtonGroup group = new ButtonGroup();
            foreach (var kv in firstLevelOrdered)
            {
                WeiXinMenu level1 = kv.Value;
                // A top-level menu with child entries becomes a SubButton that holds only its
                // name, with each child as a link button. Its own Url is not used.
                if (second.ContainsKey(kv.Key))
                {
                    SubButton level2 = new SubButton
                    {
                        name = level1.Name
                    };
                    if (second[kv.Key] != null && second[kv.Key].Count > 0)
                    {
                        var sub = second[kv.Key].OrderBy(p => p.Seq).ToList();
                        foreach (var sec in sub)
                        {
                            level2.sub_button.Add(new SingleViewButton
                            {
                                name = sec.Name,
                                url = sec.Url
                            });
                        }
                    }
                    group.button.Add(level2);
                }
                else
                {
                    // Without children, the top-level menu itself becomes a clickable link button
                    // with its name and Url.
                    group.button.Add(new SingleViewButton
                    {
                        name = level1.Name,
                        url = level1.Url
                    });
                }
            }
            return group;
        }
    }
}

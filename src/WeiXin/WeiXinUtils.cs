/*
 * Loads active published WeChat menu rows for an account and turns each row into a WeiXinMenu.
 * EscapeFilterValue doubles quotes in values placed into OQL filter strings here and in
 * UserWeiXinService.
 */
using Kingdee.BOS;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Objects.WeiXin;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.App.Core.WeiXin
{
    /// <summary>
    /// 微信工具类
    /// </summary>
    public static class WeiXinUtils
    {
        /// <summary>
        /// 从数据库中获得配置好的菜单
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public static DynamicObject[] GetMenusFromDB(Context ctx, WeiXinOfficialAccount account, int agentId = -1)
        {
            IMetaDataService metaSvr = ServiceHelper.GetService<IMetaDataService>();
            FormMetadata metaData = metaSvr.Load(ctx, "MOB_PublishWXMenuDetail") as FormMetadata;
            BusinessInfo businessInfo = metaData.BusinessInfo;
            IViewService viewSvr = ServiceHelper.GetService<IViewService>();
            //查询公共号下所有菜单
            var seleItems = new List<SelectorItemInfo> {
                new SelectorItemInfo("FMenuLevel"),
                new SelectorItemInfo("FMenuType"),
                new SelectorItemInfo("FParentMenu"),
                new SelectorItemInfo("FName"),
                new SelectorItemInfo("FUrl"),
                new SelectorItemInfo("FSeq"),
                new SelectorItemInfo("FStatus")};
            // Only rows with status '1' are loaded. For enterprise WeChat and OA_Standard accounts
            // the agent id is also matched, so with the default of -1 only rows stored with agent
            // -1 match.
            string strWhere = "";
            if (account.OfficialAccType == WeiXinOfficialAccountType.OA_QyWeiXin ||
                account.OfficialAccType == WeiXinOfficialAccountType.OA_Standard)
            {
                strWhere = $" FOfficialAccount = '{EscapeFilterValue(account.AppId)}' AND FAgentID = {agentId} AND FStatus = '1' ";
            }
            else
            {
                strWhere = $" FOfficialAccount = '{EscapeFilterValue(account.AppId)}' AND FStatus = '1' ";
            }

            var objs = viewSvr.Load(ctx, businessInfo, seleItems, new OQLFilter()
            {
                new OQLFilterHeadEntityItem(){ FilterString=strWhere}
            });

            return objs;
        }

        /// <summary>
        /// 将数据库中菜单装换成微信菜单
        /// </summary>
        /// <param name="menuObj"></param>
        /// <param name="menu"></param>
        /// <returns></returns>
        public static bool TryParse(this DynamicObject menuObj, out WeiXinMenu menu)
        {
            // menu is always assigned, so on failure the caller gets a partly filled object
            // together with false.
            menu = new WeiXinMenu();
            try
            {
                menu.Id = long.Parse(menuObj["Id"].ToString());//菜单Id
                // A blank parent becomes 0. A null parent value throws inside the try, and the
                // method returns false.
                menu.ParentMenu = long.Parse(string.IsNullOrWhiteSpace(menuObj["FParentMenu"].ToString()) ? "0" : menuObj["FParentMenu"].ToString());//父菜单
                // The as cast yields null when the stored value is not a string, instead of
                // throwing.
                menu.Url = menuObj["FUrl"] as string;//URL地址
                menu.Name = menuObj["FName"] as string;//菜单名称
                menu.Seq = Convert.ToInt32(menuObj["FSeq"]);//菜单顺序
            }
            catch
            {
                // Any parse or conversion failure, such as a non-numeric Id or Seq, ends here as
                // false.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 转义过滤条件值中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static string EscapeFilterValue(object value)
        {
            // Convert.ToString turns null into an empty string, and each ' becomes '', so a'b is
            // written as a''b inside the quoted filter literal.
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}

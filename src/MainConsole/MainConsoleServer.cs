/*
 * Builds the main console's menu trees as JSON and keeps per-user copies of them in the area
 * cache. The public menu entry points pass to GetMenuArrayCore. It reads a subsystem's function
 * groups and detail functions from the console metadata tables in one ordered query, filters each
 * row through the allowed-function sets, the object permission check and the visibility check, and
 * nests the detail items under their groups. GetTopRecentMenus applies the same checks to the
 * user's recent-search records and returns one "recent" group. GetMenuArrayForCache and
 * ClearMenuArrayCache build the same cache keys from the database ID, user name and user ID plus a
 * suffix, so a change to the key format must be made in both.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Util;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Resource;
using Kingdee.BOS.App.Core.Utils;
using Kingdee.BOS.Orm;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.App;

namespace Kingdee.BOS.App.Core.MainConsole
{
    /// <summary>
    /// 主页菜单
    /// </summary>
    [HotUpdate]
    public partial class MainConsoleServer : Kingdee.BOS.Contracts.IMainConsoleServer
    {
        /// <summary>
        /// 当前主菜单展现模式
        /// </summary>
		protected const string C_CurrentMainMenuDisplayModel = "CurDisplayModel";

        /// <summary>
        /// 个人自定义模块本地化值
        /// </summary>
        private LocaleValue _personalLocalValue;

        /// <summary>
        /// 重载MainConsole.aspx.cs GetMenuArray方法,获取菜单项
        /// </summary>
        /// <param name="ctx">当前的Context</param>
        /// <param name="strSubSystemId">子系统ID</param>
        /// <returns>菜单JSON对象</returns>
        public JSONArray GetMenuArray(Context ctx, string strSubSystemId)
        {
            // Uses the site ID from the web configuration. Callers that need another site use the
            // three-argument overload.
            return this.GetMenuArray(ctx, strSubSystemId, WebConfigHelper.CurrentSiteId);
        }

        /// <summary>
        /// 把用户下的全部菜单结构数据都写如缓存
        /// </summary>
        /// <param name="ctx"></param>
        public void GetMenuArrayForCache(Context ctx)
        {
            //根据站点获取菜单数据，固定引用网站1，否则所以站点多一份缓存
            object cache = CacheUtil.GetCache(ctx.GetAreaCacheKey(),
                WebConfigHelper.CurrentSiteId,
                String.Format("{0}_{1}_{2}_searchMenuDataObj", ctx.DBId, ctx.UserName, ctx.UserId));

            //根据站点获取菜单数据，固定引用网站1，否则所以站点多一份缓存
            object cacheMenu = CacheUtil.GetCache(ctx.GetAreaCacheKey(),
                WebConfigHelper.CurrentSiteId,
                String.Format("{0}_{1}_{2}_menuArray", ctx.DBId, ctx.UserName, ctx.UserId));

            // The two cache entries are checked and filled on their own. A missing menu map is
            // rebuilt even when the search data is cached, and the reverse. For DBId db1, user
            // admin and user ID 100, this key is "db1_admin_100_menuArray", scoped by the area
            // cache key and the current site.
            if (cacheMenu == null)
            {
                // Runs one menu query per subsystem returned by GetAllSubSystemId, so filling a
                // cold cache costs one database round trip per localized subsystem.
                cacheMenu = GetAllSubSystemId(ctx);
                // The stored value is the whole dictionary of subsystem ID to menu array, so later
                // reads get every subsystem's tree from one entry.
                CacheUtil.SetCache(ctx.GetAreaCacheKey(),
                    WebConfigHelper.CurrentSiteId,
                      String.Format("{0}_{1}_{2}_menuArray", ctx.DBId, ctx.UserName, ctx.UserId), cacheMenu);
            }

            // When the search menu data is missing, its companion entries are rewritten from the
            // same call so that they match it. These are the subsystem set, the permitted object
            // types and the recent menus.
            if (cache == null)
            {
                //获取推荐搜索菜单数据
                HashSet<string> subSystem = null;
                HashSet<string> allHasPermissionObjectTypes = null;
                JSONArray recentMenusArray = new JSONArray();
                // All three out values come from the same call that produces the search data, and
                // each is stored below under its own key suffix.
                cache = GetSearchMenuDataForRecentMenu(ctx, WebConfigHelper.CurrentSiteId, out subSystem, out allHasPermissionObjectTypes, out recentMenusArray);
                CacheUtil.SetCache(ctx.GetAreaCacheKey(), WebConfigHelper.CurrentSiteId, String.Format("{0}_{1}_{2}_searchMenuDataObj", ctx.DBId, ctx.UserName, ctx.UserId), cache);
                //子系统序列化
                CacheUtil.SetCache(ctx.GetAreaCacheKey(), WebConfigHelper.CurrentSiteId, String.Format("{0}_{1}_{2}_subSystem", ctx.DBId, ctx.UserName, ctx.UserId), subSystem);
                //有有权限的json数据
                CacheUtil.SetCache(ctx.GetAreaCacheKey(), WebConfigHelper.CurrentSiteId, String.Format("{0}_{1}_{2}_allHasPermissionObjectTypes", ctx.DBId, ctx.UserName, ctx.UserId), allHasPermissionObjectTypes);
                //最近使用菜单模块数据
                CacheUtil.SetCache(ctx.GetAreaCacheKey(), WebConfigHelper.CurrentSiteId, String.Format("{0}_{1}_{2}_recentmenuItem", ctx.DBId, ctx.UserName, ctx.UserId), recentMenusArray);
            }
        }

        /// <summary>
        /// 清理菜单数据的缓存
        /// </summary>
        /// <param name="ctx"></param>
        public void ClearMenuArrayCache(Context ctx)
        {
            // Removes four of the per-user entries written by GetMenuArrayForCache, plus a
            // full-text search entry. The next GetMenuArrayForCache call then rebuilds the menu
            // map and the search data.
            CacheUtil.ClearCache(ctx.GetAreaCacheKey(),
                WebConfigHelper.CurrentSiteId,
                String.Format("{0}_{1}_{2}_searchMenuDataObj", ctx.DBId, ctx.UserName, ctx.UserId));
            CacheUtil.ClearCache(ctx.GetAreaCacheKey(),
                WebConfigHelper.CurrentSiteId,
                String.Format("{0}_{1}_{2}_subSystem", ctx.DBId, ctx.UserName, ctx.UserId));
            CacheUtil.ClearCache(ctx.GetAreaCacheKey(),
                WebConfigHelper.CurrentSiteId,
                String.Format("{0}_{1}_{2}_allHasPermissionObjectTypes", ctx.DBId, ctx.UserName, ctx.UserId));
            CacheUtil.ClearCache(ctx.GetAreaCacheKey(),
                WebConfigHelper.CurrentSiteId,
                String.Format("{0}_{1}_{2}_menuArray", ctx.DBId, ctx.UserName, ctx.UserId));
            // The two boolean arguments format as "True", so for db1, admin and 100 this key is
            // "db1_admin_100_True_True_FullTextSearchMenuDataObj".
            CacheUtil.ClearCache(ctx.GetAreaCacheKey(),
             WebConfigHelper.CurrentSiteId,
             string.Format("{0}_{1}_{2}_{3}_{4}_FullTextSearchMenuDataObj", ctx.DBId, ctx.UserName, ctx.UserId, true, true)
                );
        }

        /// <summary>
        /// 获取所有的子系统信息,并缓存结果
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private Dictionary<string, JSONArray> GetAllSubSystemId(Context ctx)
        {
            // The user's LCID is bound as a parameter, and the WHERE on FLOCALEID drops any
            // subsystem that has no row for that locale, so such subsystems get no menu entry.
            string sql = "SELECT A.FID FROM T_META_SUBSYSTEM A LEFT JOIN T_META_SUBSYSTEM_L B ON A.FID=B.FID WHERE FLOCALEID=@FLOCALEID";
            List<SqlParam> ps = new List<SqlParam>();
            ps.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID));

            // Keyed by subsystem ID. Dictionary.Add throws if the reader returns the same FID
            // twice.
            Dictionary<string, JSONArray> menuArr = new Dictionary<string, JSONArray>();

            using (IDataReader dr = DBUtils.ExecuteReader(ctx, sql, ps))
            {
                while (dr.Read())
                {
                    // The client type does not change between rows. It only decides the HTML flag
                    // passed to GetMenuArrayCore for each subsystem.
                    bool isHtml = ctx.ClientInfo != null && ctx.ClientInfo.ClientType == ClientType.Html ? true : false;
                    JSONArray menuArray = GetMenuArrayCore(ctx, dr["FID"].ToString(), WebConfigHelper.CurrentSiteId, isHtml);
                    menuArr.Add(dr["FID"].ToString(), menuArray);
                }
            }

            // A subsystem whose filtered tree is empty still gets an entry, holding an empty
            // array.
            return menuArr;
        }

        /// <summary>
        /// 重载MainConsole.aspx.cs GetMenuArray方法,获取菜单项
        /// </summary>
        /// <param name="ctx">当前的Context</param>
        /// <param name="strSubSystemId">子系统ID</param>
        /// <param name="siteId">站点ID</param>
        /// <returns>菜单JSON对象</returns>
        public JSONArray GetMenuArray(Context ctx, string strSubSystemId, string siteId)
        {
            // Default flags: not HTML, and no per-item "ishasfuncion" value.
            return GetMenuArrayCore(ctx, strSubSystemId, siteId);
        }

        /// <summary>
        /// 获取菜单项
        /// <param name="ctx">当前的Context</param>
        /// <param name="strSubSystemId">子系统ID</param>
        /// <param name="siteId">站点ID</param>
        /// <param name="hasOfenFun">是否获取是否有使用过报表分析报告</param>
        /// <returns>菜单JSON对象</returns>
        /// </summary>
        public JSONArray GetMenuArray(Context ctx, string strSubSystemId, string siteId, bool hasOfenFun)
        {
            // Forwards the caller's flag, which adds the per-user usage count column to the
            // desktop query and an "ishasfuncion" boolean to each node.
            return GetMenuArrayCore(ctx, strSubSystemId, siteId, false, hasOfenFun);
        }

        /// <summary>
        /// 获取子系统的菜单树形结构,支持HTML
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="strSubSystemId"></param>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public JSONArray GetHtmlMenuArray(Context ctx, string strSubSystemId, string siteId)
        {
            // Passes the HTML flag. Which SQL runs inside the core is decided by ctx.ClientType,
            // not by this flag.
            return GetMenuArrayCore(ctx, strSubSystemId, siteId, true);
        }

        /// <summary>
        /// 获取菜单项
        /// <param name="ctx">当前的Context</param>
        /// <param name="strSubSystemId">子系统ID</param>
        /// <param name="siteId">站点ID</param>
        /// <returns>菜单JSON对象</returns>
        /// </summary>
        private JSONArray GetMenuArrayCore(Context ctx, string strSubSystemId, string siteId, bool isHtml = false, bool ishasofenfun = false)
        {
            // The proxy carries the per-row object permission checks made in the read loop below.
            SystemMenuProxy proxy = new SystemMenuProxy(ctx);

            HashSet<string> userAllowedFuncIDHash, userAllowedQingFuncIDHash = null;
            // When filterMenu is true, a group row must be in the Qing set and a detail row in the
            // function set. When false, neither set is consulted.
            var filterMenu = GetAllowDetailFunc(ctx, siteId, out userAllowedFuncIDHash, out userAllowedQingFuncIDHash);
            //获取平台用户配置权限
            //获取菜单数据
            string sql = "";

            // Both queries return the same columns. Level 1 rows are groups with parent '0',
            // visibility -1 and '*' for the object and permission item. Level 2 rows are detail
            // functions whose parent is their group's ID. Names fall back to locale 2052 when the
            // user's locale has none, and rows with neither name are dropped. This HTML form
            // requires fhtmlstatus '1' and always returns 0 for ishasfuncion.
            if (ctx.ClientType == ClientType.Html)
            {
                sql = String.Format(
                        @"select -1 as FVisible,a.fsubfuncid as fid, '0' as fnodeparent, 
                1 as fnodeLevel,case when b.fname is null then b2.fname else b.fname end fname, a.Fnumber as fnumber ,a.fseq,'*' as fobjectid,'*' as fpermissionitemid,N'' AS FCUSTOMPARAMS,' ' as FAuthPMObjectTypeid,-1 as FModelTypeID,0 as ishasfuncion
                from {0} a left join {1} b
                on a.FSubFuncID = b.Fsubfuncid and b.flocaleid = @flocaleid
                left join {1} b2 on a.FSubFuncID = b2.FSubFuncID and b2.flocaleid = {4}
                where a.Fsubsystemid = @Fsubsystemid
                and (b.fname is not null or b2.fname is not null)                
                union
                select a.FVisible,a.fDetailfuncid as fid,a.fsubfuncid as fnodeparent, 2 as fnodeLevel, case when b.fname is null then b2.fname else b.fname end fname,a.Fnumber as fnumber,a.fseq,
                a.fobjectid,a.fpermissionitemid,a.FCUSTOMPARAMS,a.FAuthPMObjectTypeid,h.FModelTypeID,0 as ishasfuncion
                from {2} a left join {3} b
                on a.FDetailFuncID = b.FDetailfuncid and b.flocaleid = @flocaleid
                left join {3} b2 on a.FDetailFuncID = b2.FDetailfuncid and b2.flocaleid = {4}
                inner join t_meta_objectType h on h.fid=a.fobjectid
                where a.fhtmlstatus ='1' and a.fSubFuncID in (select fSubFuncID from {0} where Fsubsystemid = @Fsubsystemid)                 
                and (b.fname is not null or b2.fname is not null)                 
                order by fnodeLevel,fseq",
                        "T_META_CONSOLESUBFUNC",
                        "T_META_CONSOLESUBFUNC_L",
                        "T_META_CONSOLEDETAIL",
                        "T_META_CONSOLEDETAIL_L",
                         2052);
            }
            else
            {
                // The desktop form requires fstatus '1'. With ishasofenfun, ishasfuncion counts
                // the T_BAS_FUNCTION rows this user created for the detail function. For a detail
                // ID that starts with "QingAnalysis-", the LIKE is true for every row, so it
                // counts all rows the user created.
                sql = String.Format(
                        @"select -1 as FVisible,a.fsubfuncid as fid, '0' as fnodeparent, 
                1 as fnodeLevel,case when b.fname is null then b2.fname else b.fname end fname,a.Fnumber as fnumber ,a.fseq,'*' as fobjectid,'*' as fpermissionitemid,N'' AS FCUSTOMPARAMS,' ' as FAuthPMObjectTypeid,-1 as FModelTypeID,0 as ishasfuncion
                from {0} a left join {1} b
                on a.FSubFuncID = b.Fsubfuncid and b.flocaleid = @flocaleid
                left join {1} b2 on a.FSubFuncID = b2.FSubFuncID and b2.flocaleid = {5}
                where a.Fsubsystemid = @Fsubsystemid
                and  (b.fname is not null or b2.fname is not null) 
                union
                select a.FVisible,a.fDetailfuncid as fid,a.fsubfuncid as fnodeparent, 2 as fnodeLevel,case when b.fname is null then b2.fname else b.fname end fname,a.Fnumber as fnumber,a.fseq,
                a.fobjectid,a.fpermissionitemid,a.FCUSTOMPARAMS,a.FAuthPMObjectTypeid,h.FModelTypeID,{4}
                from {2} a left join {3} b
                on a.FDetailFuncID = b.FDetailfuncid and b.flocaleid = @flocaleid
                left join {3} b2 on a.FDetailFuncID = b2.FDetailfuncid and b2.flocaleid = {5}
                inner join t_meta_objectType h on h.fid=a.fobjectid
                where a.fstatus ='1' and a.fSubFuncID in (select fSubFuncID from {0} where Fsubsystemid = @Fsubsystemid)                 
                and (b.fname is not null or b2.fname is not null)
                order by fnodeLevel,fseq",
                        "T_META_CONSOLESUBFUNC",
                        "T_META_CONSOLESUBFUNC_L",
                        "T_META_CONSOLEDETAIL",
                        "T_META_CONSOLEDETAIL_L",
                        ishasofenfun ? $"(select count(fid) from {"T_BAS_FUNCTION"} where fcreatorid={ctx.UserId} and (FSUBFUNCID=a.FDETAILFUNCID OR a.FDETAILFUNCID LIKE 'QingAnalysis-%')) as ishasfuncion" : "0 as ishasfuncion",
                         2052);
            }

            // Passed to every permission check. It is set only by the saved display mode below.
            bool isOrgDisplayModel = false;
            List<SqlParam> ps = new List<SqlParam>();
            ps.Add(new SqlParam("@flocaleid", KDDbType.Int32, ctx.UserLocale.LCID));
            ps.Add(new SqlParam("@Fsubsystemid", KDDbType.AnsiString, strSubSystemId));

            IUserParameterService service = ServiceHelper.GetService<IUserParameterService>();
            // The saved display mode is stored as JSON. Only a "key" equal to "OrgDisplayModel",
            // compared without regard to case, turns on the organization mode. An empty or
            // whitespace value leaves it false.
            string sValue = service.Load(ctx, " ", ctx.UserId, C_CurrentMainMenuDisplayModel);
            JSONObject jsonReport = new JSONObject();
            if (!string.IsNullOrWhiteSpace(sValue))
            {
                jsonReport = KDObjectConverter.DeserializeObject<JSONObject>(sValue);
                if (StringUtils.EqualsIgnoreCase((string)jsonReport["key"], "OrgDisplayModel"))
                {
                    isOrgDisplayModel = true;
                }
            }

            // Width for detail items: 250 when the user's LCID is 1033, 180 for any other locale.
            double width = ctx.UserLocale.LCID == 1033 ? 250 : 180;
            Dictionary<string, JSONObject> nodes = new Dictionary<string, JSONObject>();
            // ORDER BY fnodeLevel returns every group row before any detail row, so a detail's
            // parent is already in nodes when the detail is read.
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, sql, ps))
            {
                while (dr.Read())
                {
                    // Groups are matched against the Qing set and details against the function
                    // set. Without filtering, every row moves on to the permission check.
                    if ((filterMenu && dr["fnodeLevel"].ToString() == "1" && userAllowedQingFuncIDHash.Contains(dr["fid"].ToString()))
                             || (filterMenu && dr["fnodeLevel"].ToString() == "2" && userAllowedFuncIDHash.Contains(dr["fid"].ToString()))
                             || (filterMenu == false))
                    {
                        // A row must pass both the object permission check for this subsystem and
                        // the visibility check on FVisible. Group rows carry -1 and '*' for these.
                        if (proxy.IsAuthorisedObjectItem(proxy.GetAuthPMObjectTypeId(dr), dr["fpermissionitemid"].ToString(), strSubSystemId, isOrgDisplayModel) &&
                                ConsoleDetailVisible(ctx, dr["FVisible"]))
                        {

                            // A group becomes a node with an empty "items" array. Later detail
                            // rows fill that array.
                            if (Convert.ToInt32(dr["fnodeLevel"]) == 1)
                            {
                                JSONObject item = new JSONObject();

                                string id = dr["fid"].ToString();
                                item.Put("id", id);
                                item.Put("icon", "ListItems.png");
                                item.Put("text", dr["fname"].ToString());
                                if (ishasofenfun)
                                {
                                    item.Put("ishasfuncion", Convert.ToInt32(dr["ishasfuncion"]) > 0 ? true : false);
                                }

                                // Dictionary.Add throws if two group rows share an ID.
                                nodes.Add(id, item);

                                JSONArray nodeItems = new JSONArray();
                                item.Put("items", nodeItems);
                            }

                            else if (Convert.ToInt32(dr["fnodeLevel"]) == 2)
                            {
                                string obid = Convert.ToString(dr["fobjectid"]);
                                var modelTypeId = Convert.ToInt32(dr["FModelTypeID"]);

                                // Rows whose model type is 2200 are skipped when the context has
                                // no log database context.
                                if ((modelTypeId == 2200) && (ctx.LogDBContext == null))
                                {
                                    continue;
                                }

                                JSONObject item = new JSONObject();
                                item.Put("width", width);
                                var id = dr["fid"].ToString();

                                // Details listed by CheckHtmlNotNeed are left out only for HTML
                                // clients.
                                if (CheckHtmlNotNeed(id)
                                    && ctx.ClientType == ClientType.Html)
                                {
                                    continue;
                                }

                                var pId = dr["fnodeparent"].ToString();

                                item.Put("id", id);
                                item.Put("icon", "ListItem.png");
                                item.Put("text", dr["fname"].ToString());
                                // The tooltip joins number and name with a space. For example,
                                // number "BD001" and name "Sales" give "BD001 Sales".
                                item.Put("tooltip", dr["fnumber"].ToString() + " " + dr["fname"].ToString());
                                item.Put("objectid", obid);
                                if (ishasofenfun)
                                {
                                    item.Put("ishasfuncion", Convert.ToInt32(dr["ishasfuncion"]) > 0 ? true : false);
                                }

                                // If the parent group was filtered out earlier, it is not in
                                // nodes, and the detail is dropped without error.
                                JSONObject menuItem = null;
                                nodes.TryGetValue(pId, out menuItem);
                                if (menuItem != null)
                                {
                                    JSONArray items = (JSONArray)menuItem["items"];
                                    items.Add(item);
                                }
                            }
                        }
                    }
                }
                dr.Close();
                JSONArray nodeItemsFinal = new JSONArray();
                // Only groups holding at least one detail are returned. For example, group A with
                // two details and group B with none give an array holding only A.
                foreach (JSONObject node in nodes.Values)
                {
                    JSONArray items = (JSONArray)node["items"];
                    if (items.Count > 0)
                    {
                        nodeItemsFinal.Add(node);
                    }
                }

                return nodeItemsFinal;
            }
        }

        /// <summary>
        /// 获取最近使用菜单
        /// <param name="ctx">上下文</param>
        /// <param name="fetchCount">获取数量</param>
        /// <param name="siteId"></param>
        /// <returns></returns>
        /// </summary>
        public JSONArray GetTopRecentMenus(Context ctx, MenuClickSourceType[] sourceTypes, string siteId, bool ishasofenfun = false, int fetchCount = 20)
        {
            // The result is a single root group "MyRecentSubFunc" whose items are the recent
            // detail functions. Every detail row names it as its parent.
            JSONArray menuArray = new JSONArray();
            JSONObject item = new JSONObject();
            item.Put("id", "MyRecentSubFunc");
            item.Put("icon", "ListItems.png");
            item.Put("text", ResManager.LoadKDString("最近使用", "002002000022540", SubSystemType.BOS));
            menuArray.Add(item);

            JSONArray nodeItems = new JSONArray();
            List<string> arrays = new List<string>();
            item.Put("items", nodeItems);
            // Unlike GetMenuArrayCore, the width comes from the parameter form, not from the
            // locale.
            double width = GetMenuWidthFromParamterForm(ctx);
            // The count starts at 1 and the loop breaks once it exceeds fetchCount. With 20, it
            // reaches 21 after the twentieth item and the next row stops the loop, so at most
            // fetchCount items are returned.
            int fetchedCount = 1;

            SystemMenuProxy proxy = new SystemMenuProxy(ctx);
            HashSet<string> userAllowedFuncIDHash, userAllowedQingFuncIDHash = null;
            var filterMenu = GetAllowDetailFunc(ctx, siteId, out userAllowedFuncIDHash, out userAllowedQingFuncIDHash);

            bool isOrgDisplayModel = false;
            IUserParameterService service = ServiceHelper.GetService<IUserParameterService>();
            string sValue = service.Load(ctx, " ", ctx.UserId, C_CurrentMainMenuDisplayModel);
            JSONObject jsonReport = new JSONObject();
            if (!string.IsNullOrWhiteSpace(sValue))
            {
                jsonReport = KDObjectConverter.DeserializeObject<JSONObject>(sValue);
                if (StringUtils.EqualsIgnoreCase((string)jsonReport["key"], "OrgDisplayModel"))
                {
                    isOrgDisplayModel = true;
                }
            }

            //获取平台用户配置权限
            //获取菜单数据
            string sql = String.Format(@"select -1 as FVisible,ru.FCONSOLEDETAILID as fid,'MyRecentSubFunc' as fnodeparent,2 as fnodeLevel,
            case when b.fname is null then b2.fname else b.fname end fname,a.Fnumber as FNUMBER,a.fpermissionitemid,a.FAuthPMObjectTypeid,c.Fsubsystemid,
            a.fobjectid,h.FModelTypeID,ru.FSEARCHDATE as SEARCHDATE,{0}
            from T_SEC_USERLATELYSEARCH ru 
			inner join t_meta_objectType h on h.fid=ru.FFORMID
            left join t_meta_consoleDetail a on ru.FCONSOLEDETAILID=a.FDETAILFUNCID 
            left join t_meta_consoleDetail_L b on ru.FCONSOLEDETAILID=b.FDETAILFUNCID and b.FLOCALEID=@FLOCALEID
            left join t_meta_consoleDetail_L b2 on ru.FCONSOLEDETAILID = b2.FDETAILFUNCID and b2.FLOCALEID = 2052
            left join T_META_CONSOLESUBFUNC c on a.FSubFuncID = c.FSubFuncID
            where ru.FUSERID=@FUSERID {1} and (b.fname is not null or b2.fname is not null) and {2} order by SEARCHDATE desc, Fnumber",
                ishasofenfun ? $"(select count(fid) from {"T_BAS_FUNCTION"} where fcreatorid={ctx.UserId} and (FSUBFUNCID=a.FDETAILFUNCID OR a.FDETAILFUNCID LIKE 'QingAnalysis-%')) as ishasfuncion" : "0 as ishasfuncion",
                sourceTypes != null && sourceTypes.Length > 0 ? $"and FSOURCETYPE IN({string.Join(",", sourceTypes.Select(t => (int)t))})" : string.Empty,
                ctx.ClientType == ClientType.Html ? "a.fhtmlstatus ='1'" : "a.fstatus ='1'");

            // The query above reads the user's recent-search records newest first. It joins the
            // detail metadata for name, permission and subsystem, and applies the same locale
            // fallback and name rule as the menu query. When sourceTypes is given, it is filtered
            // by the integer values of the source types. It uses the status column that matches
            // the client type.
            List<SqlParam> ps = new List<SqlParam>();
            // Here the locale is bound as a string, while the menu query binds it as an Int32.
            ps.Add(new SqlParam("@FLOCALEID", KDDbType.String, ctx.UserLocale.LCID.ToString()));
            // The user ID is bound as a parameter for the outer filter. The ishasfuncion subquery
            // embeds it directly in the text.
            ps.Add(new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId));

            using (IDataReader dr = DBUtils.ExecuteReader(ctx, sql, ps))
            {
                while (dr.Read())
                {
                    // Rows skipped by the checks below do not raise the count. Only items that are
                    // actually added do.
                    if (fetchedCount > fetchCount)
                    {
                        break;
                    }

                    // The query returns 2 as fnodeLevel for every row, so this test always passes,
                    // and only the function set is used for filtering.
                    if (Convert.ToInt32(dr["fnodeLevel"]) == 2)
                    {
                        if ((filterMenu && dr["fnodeLevel"].ToString() == "2" && userAllowedFuncIDHash.Contains(dr["fid"].ToString()))
                             || (filterMenu == false))
                        {
                            // The subsystem ID comes from each row through the group join, because
                            // recent items can come from any subsystem.
                            if (proxy.IsAuthorisedObjectItem(proxy.GetAuthPMObjectTypeId(dr), dr["fpermissionitemid"].ToString(), dr["Fsubsystemid"].ToString(), isOrgDisplayModel) &&
                                ConsoleDetailVisible(ctx, dr["FVisible"]))
                            {
                                string obid = Convert.ToString(dr["fobjectid"]);

                                JSONObject nodeItem = new JSONObject();
                                nodeItem.Put("width", width);
                                string id = dr["fid"].ToString();
                                // Rows are sorted by SEARCHDATE descending, so the first row for
                                // an ID is its latest use. Later duplicates are neither added nor
                                // counted.
                                if (!arrays.Exists(t => t == id))
                                {
                                    var pId = dr["fnodeparent"].ToString();

                                    nodeItem.Put("id", id);
                                    nodeItem.Put("icon", "ListItem.png");
                                    nodeItem.Put("text", dr["fname"].ToString());
                                    nodeItem.Put("tooltip", dr["fnumber"].ToString() + " " + dr["fname"].ToString());
                                    nodeItem.Put("objectid", obid);
                                    if (ishasofenfun)
                                    {
                                        nodeItem.Put("ishasfuncion", Convert.ToInt32(dr["ishasfuncion"]) > 0 ? true : false);
                                    }
                                    nodeItems.Add(nodeItem);
                                    arrays.Add(id);
                                    fetchedCount++;
                                }
                            }
                        }
                    }
                }
            }
            // Set to the localized empty-list tip when nothing passed the checks, and to null
            // otherwise.
            item["emptytips"] = (nodeItems.Count < 1 ? ResManager.LoadKDString("暂未使用任何应用", "002002000022674", SubSystemType.BOS) : null);
            return menuArray;
        }

        /// <summary>
        /// 获取推荐菜单树形结构数据
        /// subSystem:子系统以序列话结果返回
        /// allHasPermissionObjectTypes:有权限的数据以序列化返回
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="siteId"></param>
        /// <returns></returns>
        public JSONArray GetSearchMenuData(Context ctx, string siteId, out HashSet<string> subSystem, out HashSet<string> allHasPermissionObjectTypes)
        {
            // This array is only a target for the out argument. The recent menu data it receives
            // is not returned to the caller.
            JSONArray menuArray = new JSONArray();

            // Runs the same builder that GetMenuArrayForCache caches, but hands back only the
            // search tree, the subsystem set and the permitted object types.
            return GetSearchMenuDataForRecentMenu(ctx, siteId, out subSystem, out allHasPermissionObjectTypes, out menuArray);
        }
    }
}

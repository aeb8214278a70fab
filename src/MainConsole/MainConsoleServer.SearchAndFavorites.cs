/*
 * Builds the menu data for the workbench's menu search and for its favorites and recent-function
 * panels. Each public method runs SQL over the console menu metadata tables in the current user's
 * locale, reads the rows one at a time and drops those the user may not see. Every method filters
 * rows through GetAllowDetailFunc's optional allow-list of detail function ids for the site and
 * through ConsoleDetailVisible on the FVisible column; the two menu methods also apply
 * SystemMenuProxy's user type and permission checks and drop ids listed for CheckHtmlNotNeed on
 * mobile clients. Rows that pass become JSONArray or JSONObject entries in the order the reader
 * returns them. The methods keep only local state; CheckHtmlNotNeed reads a class field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;

using Kingdee.BOS.Contracts;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.App;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Permission;

using Kingdee.BOS;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.MainConsole
{
    public partial class MainConsoleServer : IMainConsoleServer 
	{
		#region 菜单树
		/// <summary>
		/// Returns the searchable menu, with the user's recently searched entries first. Out
		/// parameters: subSystem gets the subsystem ids of the regular entries kept,
		/// allHasPermissionObjectTypes gets fobjectid for every kept row, and recentMenuItem gets
		/// only the recent entries.
		/// </summary>
		public JSONArray GetSearchMenuDataForRecentMenu(Context ctx, string siteId,out HashSet<string> subSystem, out HashSet<string> allHasPermissionObjectTypes ,out JSONArray recentMenuItem)
		{
			// The result may be null. It is read only for the organisation-management subsystem
			// rule in the loop below.
			var menuParamter = Contracts.ServiceFactory.GetService<Contracts.Permission.IPermissionParameteService>(ctx).GetSysAdminParameterSetting(ctx);
			// Recent rows come from the user's search history with FSOURCETYPE 0. The name falls
			// back to locale 2052 when the user's locale has none, and isrecentmenu is '1'. This
			// text is appended after a union below, so its trailing order by sorts the whole
			// union: recent rows first, newest search date first, then by number.
			string sql = string.Format(@" select -1 as FVisible,ru.FCONSOLEDETAILID as fid,'0' as fnodeparent,2 as fnodeLevel,
                case when b.fname is null then b2.fname else b.fname end fname,a.Fnumber as FNUMBER,c.fnumber as fsubfuncnumber,d.fname as fsubfuncname,e.fid  as fisfavor,a.fpermissionitemid,a.FAuthPMObjectTypeid,  
                c.FSubSystemId,a.fobjectid,SL.fname as fsubsysname,h.FModelTypeID,'1' as isrecentmenu,ru.FSEARCHDATE as SEARCHDATE,tc.FNAME as DomainName
                from T_SEC_USERLATELYSEARCH ru 
				inner join t_meta_objectType h on h.fid=ru.FFORMID
                left join t_meta_consoleDetail a on ru.FCONSOLEDETAILID=a.FDETAILFUNCID 
                left join t_meta_consoleDetail_L b on ru.FCONSOLEDETAILID=b.FDETAILFUNCID and b.FLOCALEID={0}
                left join t_meta_consoleDetail_L b2 on ru.FCONSOLEDETAILID = b2.FDETAILFUNCID and b2.FLOCALEID = 2052
				left join t_meta_consoleSubFunc c on a.fsubfuncid = c.fsubfuncid
				inner join t_meta_consoleSubFunc_L d on c.FSubFuncID = d.Fsubfuncid  and d.FLOCALEID={0}
                left join t_bas_myfavor e on a.FDetailFuncID = e.FMenuDetailId and e.FUserId = {1} 
                INNER JOIN T_META_SUBSYSTEM S ON c.FSUBSYSTEMID=S.FID 
                INNER JOIN T_META_SUBSYSTEM_L SL on S.FID=SL.FID and SL.FLOCALEID={0}
                INNER JOIN T_META_TOPCLASS_L tc ON S.FTOPCLASSID=tc.FTOPCLASSID and tc.FLOCALEID={0}
                where ru.FSOURCETYPE=0 and ru.FUSERID={1} and (b.fname is not null or b2.fname is not null) order by isrecentmenu desc,SEARCHDATE desc, Fnumber  ", ctx.UserLocale.LCID.ToString(), ctx.UserId);
			//移动端菜单包含全部
			string mobileMenu = @"select a.FVisible,a.fDetailfuncid as fid, a.fsubfuncid as fnodeparent, 2 as fnodeLevel, 
                case when b.fname is null then b2.fname else b.fname end fname, a.Fnumber as FNUMBER,
                c.fnumber as fsubfuncnumber, d.fname  as fsubfuncname , e.fid as fisfavor,a.fpermissionitemid,a.FAuthPMObjectTypeid,
                c.FSubSystemId,a.fobjectid,SL.fname as fsubsysname,h.FModelTypeID,'0' as isrecentmenu,getdate() as SEARCHDATE,tc.FNAME as DomainName
                from t_meta_consoleDetail a 
                inner join t_meta_objectType h on h.fid=a.fobjectid
                left join t_meta_consoleDetail_L b on a.FDetailFuncID = b.FDetailfuncid and b.FLOCALEID={0}
                left join t_meta_consoleDetail_L b2 on a.FDetailFuncID = b2.FDetailfuncid and b2.FLOCALEID=2052
                inner join t_meta_consoleSubFunc c on a.fsubfuncid = c.fsubfuncid
                inner join t_meta_consoleSubFunc_L d on c.FSubFuncID = d.Fsubfuncid  and d.FLOCALEID={0}
                left join t_bas_myfavor e on a.FDetailFuncID = e.FMenuDetailId and e.FUserId = {1} 
                INNER JOIN T_META_SUBSYSTEM S ON c.FSUBSYSTEMID=S.FID 
                INNER JOIN T_META_SUBSYSTEM_L SL on S.FID=SL.FID and SL.FLOCALEID={0}
                INNER JOIN T_META_TOPCLASS_L tc ON S.FTOPCLASSID=tc.FTOPCLASSID and tc.FLOCALEID={0}
                where  a.fhtmlstatus ='1' and (b.fname is not null or b2.fname is not null) 
                union {2} ";
			// Mobile clients list menus with fhtmlstatus '1' and desktop clients list menus with
			// fstatus '1'. The recent query is passed in as argument {2}, so its braces are not
			// parsed again. Union removes only identical rows, so a menu that is both enabled and
			// recently searched comes back twice, once with isrecentmenu '0' and once with '1'.
			if (ctx.ClientType == ClientType.Mobile)
				sql = string.Format(mobileMenu, ctx.UserLocale.LCID.ToString(), ctx.UserId, sql);
			else
			{
				sql = string.Format(@"select a.FVisible,a.fDetailfuncid as fid, a.fsubfuncid as fnodeparent, 2 as fnodeLevel, 
                case when b.fname is null then b2.fname else b.fname end fname, a.Fnumber as FNUMBER,
                c.fnumber as fsubfuncnumber, d.fname  as fsubfuncname , e.fid as fisfavor,a.fpermissionitemid,a.FAuthPMObjectTypeid,
                c.FSubSystemId,a.fobjectid,SL.fname as fsubsysname,h.FModelTypeID, '0' as isrecentmenu,getdate() as SEARCHDATE,tc.FNAME as DomainName
                from t_meta_consoleDetail a 
                inner join t_meta_objectType h on h.fid=a.fobjectid
                left join t_meta_consoleDetail_L b on a.FDetailFuncID = b.FDetailfuncid and b.FLOCALEID={0}
                left join t_meta_consoleDetail_L b2 on a.FDetailFuncID = b2.FDetailfuncid and b2.FLOCALEID = 2052
                inner join t_meta_consoleSubFunc c on a.fsubfuncid = c.fsubfuncid
                inner join t_meta_consoleSubFunc_L d on c.FSubFuncID = d.Fsubfuncid  and d.FLOCALEID={0}
                left join t_bas_myfavor e on a.FDetailFuncID = e.FMenuDetailId and e.FUserId = {1} 
                INNER JOIN T_META_SUBSYSTEM S ON c.FSUBSYSTEMID=S.FID 
                INNER JOIN T_META_SUBSYSTEM_L SL on S.FID=SL.FID and SL.FLOCALEID={0}
                INNER JOIN T_META_TOPCLASS_L tc ON S.FTOPCLASSID=tc.FTOPCLASSID and tc.FLOCALEID={0}
                where a.fstatus ='1' and (b.fname is not null or b2.fname is not null) 
                union {2}", ctx.UserLocale.LCID.ToString(), ctx.UserId, sql);
			}
			
			HashSet<string> allowDetailFuncIds = null;
			HashSet<string> filterDetailFuncIds = null;
			// When isNeedFilter is true, only rows whose fid is in allowDetailFuncIds are kept.
			// filterDetailFuncIds is not read in this method.
			bool isNeedFilter = this.GetAllowDetailFunc(ctx, siteId, out allowDetailFuncIds, out filterDetailFuncIds);

			SystemMenuProxy menuProxy = new SystemMenuProxy(ctx);
			// Only user types 1 and 2 go through the per-row action check below.
			bool needPerm = menuProxy.userType == 1 || menuProxy.userType == 2;
			var menu = new JSONArray();
			subSystem = new HashSet<string>();
			allHasPermissionObjectTypes = new HashSet<string>();
			recentMenuItem = new JSONArray();
			List<ObjectPermissionAction> actionList = null;
			// dictRecentMenu keeps the first recent row for each fid. recentMenuResult collects
			// the fids of regular rows that passed every filter, and it is later used to prune the
			// recent entries.
			Dictionary<string, JSONArray> dictRecentMenu = new Dictionary<string, JSONArray>();
			List<string> recentMenuResult = new List<string>();

			using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
			{
				while (reader.Read())
				{
					string strSubSystemId = DBReaderUtils.GetValue<string>(reader, "FSubSystemId");
					// Organisation-management rows: without the parameter or with sub-admin
					// permission off, only user type 1 sees them; with it on, types 1, 2 and 4 do.
					// For example, a type 2 user sees them only when IsEnableSubAdminPermission is
					// true.
					if (strSubSystemId == FormConst.SubSystem_OrgManange)
					{
						if (menuParamter == null || !menuParamter.IsEnableSubAdminPermission)
						{
							if (menuProxy.userType != 1)
							{
								continue;
							}
						}
						else if (menuProxy.userType != 1 && menuProxy.userType != 2 && menuProxy.userType != 4)
						{
							continue;
						}
					}
					//  #116955 【工作台】pad模式的菜单权限
					//  按钮级管理员如果无权限组权限没有菜单权限,该菜单不显示	
					string[] authPMObjectTypeIdArr = menuProxy.GetAuthPMObjectTypeId(reader);
					if (needPerm)
					{
						actionList = new List<ObjectPermissionAction>();
						foreach (string authPMObjectTypeId in authPMObjectTypeIdArr)
						{
							actionList.Add(new ObjectPermissionAction() { Id = authPMObjectTypeId, SubSystemId = strSubSystemId });
						}
						// The actions built from the row's auth object types are passed through
						// the function registered for this user type. The row is dropped when no
						// action for its own subsystem is left.
						actionList = menuProxy.DictFuncListActions[menuProxy.userType](actionList);
						var tempActionList = actionList.Where(p => p.SubSystemId == strSubSystemId);
						if (ListUtils.IsEmpty(tempActionList))
						{
							continue;
						}
					}

					//#158989 【白名单和下载中心管理】下载中心对白名单管理指定菜单权限后失效（之前增加了权限组，无分配菜单权限，权限组管理员有默认权限）
					if (isNeedFilter &&
						!allowDetailFuncIds.Contains(reader["fid"].ToString()))
					{
						//需要过滤，但该功能不在过滤列表中
						continue;
					}
					// The row counts only when it passes both the permission-item check and the
					// FVisible check.
					bool hasMenuPerm = menuProxy.IsAuthorisedObjectItem(authPMObjectTypeIdArr, DBReaderUtils.GetValue<string>(reader, "fpermissionitemid"), "");
					bool visible = this.ConsoleDetailVisible(ctx, reader["FVisible"]);

					if (hasMenuPerm
						&& visible)
					{
                        int FModelTypeID = DBReaderUtils.GetValue<int>(reader, "FModelTypeID");
                        // Model type 2200 rows are added nowhere while ctx.LogDBContext is null,
                        // so the empty branch skips them.
                        if(2200 == FModelTypeID && ctx.LogDBContext == null)
						{
							//#187302 【EAS -8.5-系统管理】未配置日志数据库导致首次登录工作台提示请配置日志数据库"
							//#183427【EAS8.5-SP1-系统管理】【黑名单】未配置日志数据库，菜单中无【白名单】菜单，登录只有【黑名单】菜单会挂死
						}
						else
						{
							string objectId = DBReaderUtils.GetValue<string>(reader, "fobjectid");
							JSONArray MenuItem = new JSONArray();
							string strId = reader["fid"].ToString();
							//Bug 307010 工作台报表中心
							bool isMobileMenu = ctx.ClientType == ClientType.Mobile;

							// A row is skipped only when the client is mobile and its id is in the
							// not-needed list; desktop clients keep every id.
							if (!CheckHtmlNotNeed(strId) || !isMobileMenu)
							{
								// Positional layout read by the client: 0 fid, 1 number, 2 name, 3
								// icon, 4 "subfunc number - subfunc name", 5 favorite flag, 6
								// subsystem name, 7 recent flag, 8 subfunc name, 9 domain name.
								// Keep this order when adding fields.
								MenuItem.Add(reader["fid"]);
								MenuItem.Add(reader["fnumber"]);
								MenuItem.Add(reader["fname"]);
								MenuItem.Add("arrowy.gif");
								MenuItem.Add(DBReaderUtils.GetValue<string>(reader, "fsubfuncnumber") + " - " + DBReaderUtils.GetValue<string>(reader, "fsubfuncname"));
								// The favorite flag is true when the left join to the user's
								// favorites matched a row.
								MenuItem.Add(Convert.IsDBNull(reader["fisfavor"]) ? false : true);
								MenuItem.Add(reader["fsubsysname"]);

								bool isRecent = StringUtils.EqualsIgnoreCase(DBReaderUtils.GetValue<string>(reader, "isrecentmenu"), "1") ? true : false;
								if (isRecent)
								{
									MenuItem.Add(isRecent); //添加一个 是否是最近常用菜单 的序列
								}
								else
								{
									MenuItem.Add(false); //添加一个 是否是最近常用菜单 的序列
								}

								// The array is stored before indexes 8 and 9 are added. Because
								// the dictionary holds the same object, the stored entry still
								// ends up with all ten values.
								if (isRecent && !dictRecentMenu.ContainsKey(ObjectUtils.GetString(reader["fid"])))
									dictRecentMenu.Add(ObjectUtils.GetString(reader["fid"]), MenuItem);

								MenuItem.Add(DBReaderUtils.GetValue<string>(reader, "fsubfuncname")); //添加一个 功能中心的菜单名字 序列
								MenuItem.Add(reader["DomainName"]);
								
								// Recent rows are held back here and only enter menu after the
								// pruning below.
								if (!isRecent)
								{
									recentMenuResult.Add(ObjectUtils.GetString(reader["fid"]));
									menu.Add(MenuItem);
									subSystem.Add(strSubSystemId);
								}

								// The object type is recorded for recent rows as well as regular
								// ones.
								allHasPermissionObjectTypes.Add(objectId);
							}
						}
					}
				}

				reader.Close();
				if (dictRecentMenu.Count > 0)
				{
					// Walks backwards and drops each recent entry whose fid never appeared as a
					// regular row that passed the filters. For example, if fid A was searched but
					// its menu is now disabled or not permitted, only the recent row for A was
					// read, so A is removed.
					for (int i = dictRecentMenu.Count - 1; i >= 0; i--)
					{
						var tmp = dictRecentMenu.ElementAtOrDefault(i);
						if (!recentMenuResult.Contains(tmp.Key))
							dictRecentMenu.Remove(tmp.Key);
					}
					if (dictRecentMenu.Count > 0)
					{
						recentMenuItem.AddRange(dictRecentMenu.Values);
						// The surviving recent entries go to the front, so each also appears a
						// second time further down as its regular row with flag 7 false.
						menu.InsertRange(0, dictRecentMenu.Values);
					}
				}
			}
		
			return menu;
		}

        /// <summary>
        /// Returns every enabled menu row as a keyed JSONObject, ordered by number, for full-text
        /// search. The two flags decide whether permission and visibility filtering apply.
        /// </summary>
        public JSONArray GetFullTextSearchMenuData(Context ctx, string siteId, bool filterHidedMenu, bool filterNoPermMenu)
        {
            string sql = "";

            if (ctx.ClientType == ClientType.Mobile)
            {
                // Here the name comes only from the user's locale through an inner join, with no
                // 2052 fallback, so menus not translated into that locale are absent. There is no
                // recent-search union.
                sql = string.Format(@"select a.FVisible,a.fDetailfuncid as fid, a.fsubfuncid as fnodeparent, 2 as fnodeLevel, 
                b.fname, a.Fnumber as fnumber ,
                c.fnumber as fsubfuncnumber, d.fname  as fsubfuncname , e.fid as fisfavor,a.fpermissionitemid,a.FAuthPMObjectTypeid,
                c.FSubSystemId,a.fobjectid,SL.fname as fsubsysname,h.FModelTypeID,tc.FNAME as DomainName
                from t_meta_consoleDetail a 
                inner join t_meta_objectType h on h.fid=a.fobjectid
                inner join t_meta_consoleDetail_L b on a.FDetailFuncID = b.FDetailfuncid and b.FLOCALEID={0}
                inner join t_meta_consoleSubFunc c on a.fsubfuncid = c.fsubfuncid
                inner join t_meta_consoleSubFunc_L d on c.FSubFuncID = d.Fsubfuncid  and d.FLOCALEID={0}
                left join t_bas_myfavor e on b.FDetailFuncID = e.FMenuDetailId and e.FUserId = {1} 
                INNER JOIN T_META_SUBSYSTEM S ON c.FSUBSYSTEMID=S.FID 
                INNER JOIN T_META_SUBSYSTEM_L SL on S.FID=SL.FID and SL.FLOCALEID={0}
                INNER JOIN T_META_TOPCLASS_L tc ON S.FTOPCLASSID=tc.FTOPCLASSID and tc.FLOCALEID={0}
                where  a.fhtmlstatus ='1' order by a.Fnumber", ctx.UserLocale.LCID.ToString(), ctx.UserId);
            }
            else
            {
                sql = string.Format(@"select a.FVisible,a.fDetailfuncid as fid, a.fsubfuncid as fnodeparent, 2 as fnodeLevel, 
                b.fname, a.Fnumber as fnumber ,
                c.fnumber as fsubfuncnumber, d.fname  as fsubfuncname , e.fid as fisfavor,a.fpermissionitemid,a.FAuthPMObjectTypeid,
                c.FSubSystemId,a.fobjectid,SL.fname as fsubsysname,h.FModelTypeID,tc.FNAME as DomainName
                from t_meta_consoleDetail a 
                inner join t_meta_objectType h on h.fid=a.fobjectid
                inner join t_meta_consoleDetail_L b on a.FDetailFuncID = b.FDetailfuncid and b.FLOCALEID={0}
                inner join t_meta_consoleSubFunc c on a.fsubfuncid = c.fsubfuncid
                inner join t_meta_consoleSubFunc_L d on c.FSubFuncID = d.Fsubfuncid  and d.FLOCALEID={0}
                left join t_bas_myfavor e on b.FDetailFuncID = e.FMenuDetailId and e.FUserId = {1} 
                INNER JOIN T_META_SUBSYSTEM S ON c.FSUBSYSTEMID=S.FID 
                INNER JOIN T_META_SUBSYSTEM_L SL on S.FID=SL.FID and SL.FLOCALEID={0}
                INNER JOIN T_META_TOPCLASS_L tc ON S.FTOPCLASSID=tc.FTOPCLASSID and tc.FLOCALEID={0}
                where a.fstatus ='1' order by a.Fnumber", ctx.UserLocale.LCID.ToString(), ctx.UserId);
            }


            HashSet<string> allowDetailFuncIds = null;
            HashSet<string> filterDetailFuncIds = null;
            bool isNeedFilter = this.GetAllowDetailFunc(ctx, siteId, out allowDetailFuncIds, out filterDetailFuncIds);

            SystemMenuProxy menuProxy = new SystemMenuProxy(ctx);
            bool needPerm = menuProxy.userType == 1 || menuProxy.userType == 2;

            JSONArray menu = new JSONArray();
            List<ObjectPermissionAction> actionList = null;

            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    string strSubSystemId = DBReaderUtils.GetValue<string>(reader, "FSubSystemId");
                    // This organisation-management rule is stricter than in
                    // GetSearchMenuDataForRecentMenu: only user type 1 passes, and the admin
                    // parameter is not consulted.
                    if (strSubSystemId == FormConst.SubSystem_OrgManange && menuProxy.userType != 1)
                    {
                        continue;
                    }
                    //  #116955 【工作台】pad模式的菜单权限
                    //  按钮级管理员如果无权限组权限没有菜单权限,该菜单不显示	
                    string[] authPMObjectTypeIdArr = menuProxy.GetAuthPMObjectTypeId(reader);
                    if (needPerm)
                    {
                        actionList = new List<ObjectPermissionAction>();
                        foreach (string authPMObjectTypeId in authPMObjectTypeIdArr)
                        {
                            actionList.Add(new ObjectPermissionAction() { Id = authPMObjectTypeId, SubSystemId = strSubSystemId });
                        }
                        actionList = menuProxy.DictFuncListActions[menuProxy.userType](actionList);
                        var tempActionList = actionList.Where(p => p.SubSystemId == strSubSystemId);
                        if (ListUtils.IsEmpty(tempActionList))
                        {
                            continue;
                        }
                    }

                    //#158989 【白名单和下载中心管理】下载中心对白名单管理指定菜单权限后失效（之前增加了权限组，无分配菜单权限，权限组管理员有默认权限）
                    if (isNeedFilter &&
                        !allowDetailFuncIds.Contains(reader["fid"].ToString()))
                    {
                        //需要过滤，但该功能不在过滤列表中
                        continue;
                    }

                    // When filterNoPermMenu or filterHidedMenu is false, rows failing that check
                    // are still returned. The user-type action check and the allow-list above
                    // always apply.
                    if (filterNoPermMenu && 
                        !menuProxy.IsAuthorisedObjectItem(authPMObjectTypeIdArr, DBReaderUtils.GetValue<string>(reader, "fpermissionitemid"), ""))
                    {
                        continue;
                    }
                    if (filterHidedMenu && 
                        !this.ConsoleDetailVisible(ctx, reader["FVisible"]))
                    {
                        continue;
                    }
                    int FModelTypeID = DBReaderUtils.GetValue<int>(reader, "FModelTypeID");
                    // Unlike the array builder above, this skip is explicit, with the same
                    // condition.
                    if (2200 == FModelTypeID && ctx.LogDBContext == null)
                    {
                        //#187302 【EAS -8.5-系统管理】未配置日志数据库导致首次登录工作台提示请配置日志数据库"
                        //#183427【EAS8.5-SP1-系统管理】【黑名单】未配置日志数据库，菜单中无【白名单】菜单，登录只有【黑名单】菜单会挂死
                        continue;
                    }
                    string objectId = DBReaderUtils.GetValue<string>(reader, "fobjectid");
                    string domainName = DBReaderUtils.GetValue<string>(reader, "DomainName");
                    
                    // Keys replace the positional layout. fisfavor carries the raw reader value,
                    // not a boolean, and there is no recent flag.
                    JSONObject MenuItem = new JSONObject();
                    string strId = reader["fid"].ToString();
                    //Bug 307010 工作台报表中心
                    bool isMobileMenu = ctx.ClientType == ClientType.Mobile;

                    // As in the recent-menu builder, listed ids are dropped only on mobile
                    // clients.
                    if (!CheckHtmlNotNeed(strId) || !isMobileMenu)
                    {
                        MenuItem["fid"] = reader["fid"];
                        MenuItem["fnumber"] = reader["fnumber"];
                        MenuItem["fname"] = reader["fname"];
                        MenuItem["icon"] = "arrowy.gif";
                        MenuItem["fsubfuncnumber"] = reader["fsubfuncnumber"];
                        MenuItem["fsubfuncname"] = reader["fsubfuncname"];
                        MenuItem["fisfavor"] = reader["fisfavor"];
                        MenuItem["fsubsystemid"] = reader["FSubSystemId"];
                        MenuItem["fsubsysname"] = reader["fsubsysname"];
                        MenuItem["fobjectid"] = objectId;
                        MenuItem["domainname"] = domainName;
                        
                        menu.Add(MenuItem);
                    }
                }

                reader.Close();
            }

            return menu;

        }

        /// <summary>
        /// True when the id is in _htmlNotNeedDetailFunctionId. Callers combine it with the mobile
        /// check.
        /// </summary>
        private bool CheckHtmlNotNeed(string detailFuntionId)
		{
			if (_htmlNotNeedDetailFunctionId.Contains(detailFuntionId))
				return true;
			return false;
		}

		/// <summary>
		/// 获取我的收藏
		/// </summary>
		/// <param name="ctx"></param>
		/// <returns></returns>
		public JSONArray GetMyFavor(Context ctx,string siteId, bool isClear = false)
		{
			// The result is always one group object with id "100", the localized label and an
			// items array. When isClear is true no query runs and the group comes back with empty
			// items.
			JSONArray RecentFuncSet = new JSONArray();
			JSONObject RecentFuncSetItem = new JSONObject();
			string strId = "100";
			RecentFuncSetItem.Put("id", strId);
			RecentFuncSetItem.Put("icon", "ListItems.png");
			RecentFuncSetItem.Put("text", ResManager.LoadKDString("最近常用", "002011030005236", SubSystemType.SYM));
			JSONArray RecentFuncSetFuncs = new JSONArray();
			RecentFuncSetItem.Put("items", RecentFuncSetFuncs);

			if (!isClear)
			{
                // Joins the user's favorites to the menu details and their names in the user's
                // locale. Favorites with no name in that locale drop out through the inner join.
                // Ordered by fid.
                string sql = string.Format(@"
                        select c.FVisible,a.fid as fuid, c.fDetailfuncid as fid, b.fname, c.Fnumber as fnumber
                        from t_bas_myfavor a 
                        inner join t_meta_consoleDetail c on a.fmenudetailid = c.FDetailFuncID
                        inner join t_meta_consoleDetail_L b on c.FDetailFuncID = b.FDetailfuncid and b.flocaleid = {1}
                        where a.fuserid={0}
                        order by fid
                        ", ctx.UserId, ctx.UserLocale.LCID); //#100617 用户的默认语系能确保得到数据

                HashSet<string> allowDetailFuncIds = null;
				HashSet<string> filterDetailFuncIds = null;
				// Fetched only when the favorites are actually read.
				bool isNeedFilter = this.GetAllowDetailFunc(ctx, siteId, out allowDetailFuncIds, out filterDetailFuncIds);

				using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))//查出用户自定义的相关功能
				{
					while (reader.Read())
					{
						// A favorite is listed only if it is visible and, when an allow-list
						// applies, its fid is on it.
						if (this.ConsoleDetailVisible(ctx, reader["FVisible"]))
						{
							//移动端只下载submit和bill中的功能
							if (!isNeedFilter ||
								allowDetailFuncIds.Contains(reader["fid"].ToString()))
							{
								JSONObject RecentFuncSetFunc = new JSONObject();
								string mystrid = reader["fid"].ToString();
								RecentFuncSetFunc.Put("id", mystrid);
								RecentFuncSetFunc.Put("icon", "ListItem.png");
								// Display text is the menu number, a space, then the name.
								RecentFuncSetFunc.Put("text", reader["fnumber"].ToString() + " " + reader["fname"].ToString());
								RecentFuncSetFuncs.Add(RecentFuncSetFunc);
							}
						}
					}
				}
			}

			RecentFuncSet.Add(RecentFuncSetItem);
			return RecentFuncSet;
		}

		/// <summary>
		/// Builds the same single-group structure as GetMyFavor, but its items come from a fixed
		/// list of detail function ids in the query rather than from the user's data. ctx.UserId is
		/// not used.
		/// </summary>
		public JSONArray GetRecentFuncSet(Context ctx, string siteId)
		{
			JSONArray RecentFuncSet = new JSONArray();
			JSONObject RecentFuncSetItem = new JSONObject();
			string strId = "100";
			RecentFuncSetItem.Put("id", strId);
			RecentFuncSetItem.Put("icon", "ListItems.png");
			RecentFuncSetItem.Put("text", ResManager.LoadKDString("最近常用", "002011030005236", SubSystemType.SYM));
			JSONArray RecentFuncSetFuncs = new JSONArray();
			RecentFuncSetItem.Put("items", RecentFuncSetFuncs);

			HashSet<string> allowDetailFuncIds = null;
			HashSet<string> filterDetailFuncIds = null;
			// The allow-list is read before the query, and it is applied to every fixed id just as
			// it is to favorites.
			bool isNeedFilter = this.GetAllowDetailFunc(ctx, siteId, out allowDetailFuncIds, out filterDetailFuncIds);

			string sql = string.Format(@"
                    select c.FVisible,c.fDetailfuncid as fuid, c.fDetailfuncid as fid, b.fname, c.Fnumber as fnumber
                    from t_meta_consoleDetail c 
                    inner join t_meta_consoleDetail_L b on c.FDetailFuncID = b.FDetailfuncid and b.flocaleid = {0}
                    where c.fDetailfuncid in ('1a1fcc18-34b0-41cf-8c82-fba4bdc421dc','14071')
                    order by fid
                    ", ctx.UserLocale.LCID);//#100617 用户的默认语系能确保得到数据

            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (reader.Read())
                {
                    // The fixed ids still go through the same visibility and allow-list filters,
                    // so fewer items than listed may be returned.
                    if (this.ConsoleDetailVisible(ctx, reader["FVisible"]))
                    {
                        //移动端只下载submit和bill中的功能
                        if (!isNeedFilter ||
                            allowDetailFuncIds.Contains(reader["fid"].ToString()))
                        {
                            JSONObject RecentFuncSetFunc = new JSONObject();
                            string strid = reader["fid"].ToString();
                            RecentFuncSetFunc.Put("id", strid);
                            RecentFuncSetFunc.Put("icon", "ListItem.png");
                            RecentFuncSetFunc.Put("text", reader["fnumber"].ToString() + " " + reader["fname"].ToString());
                            RecentFuncSetFuncs.Add(RecentFuncSetFunc);
                        }
                    }
                }
            }

            // Even when no row passes, the group object is still returned with an empty items
            // array.
            RecentFuncSet.Add(RecentFuncSetItem);
			return RecentFuncSet;
		}

		#endregion
	}
}

/*
 * Builds the data behind the main console and the HTML5 home page. It collects authorised
 * object-type ids for console detail functions and limits console functions per site, reading the
 * rules from database permission schemes or from an XML file. It answers per-item authorisation
 * questions by handing them to SystemMenuProxy, and it picks and edits the current user's card
 * layout. Site permission sets are cached per site and database id in the "SitePermission" cache
 * region. The layout methods chain together: a layout number feeds the layout query, the query
 * result drives the load-and-clone step, and UpdateH5CardSetting builds on both.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using Kingdee.BOS;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Core;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Util;
using Kingdee.BOS.Orm;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Objects.MainConsole;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.FormElement;
using Kingdee.BOS.Core.Enums;
using Kingdee.BOS.Core.BusinessFlow.ServiceArgs;
using Kingdee.BOS.Core.Validation;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.App.Core.Validation;
using Kingdee.BOS.Core.Interaction;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Mobile;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Contracts.Report;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Log;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Cache;
using Kingdee.BOS.App.Core.MainConsole;
using Kingdee.BOS.Util;
using Kingdee.BOS.Mobile.Metadata;
using Kingdee.BOS.App.Core.MainConsole;

namespace Kingdee.BOS.App.Core.MainConsole
{
    public partial class MainConsoleServer : IMainConsoleServer
    {
        /// <summary>
        /// Returns the distinct object ids of console detail rows tied to one fixed permission item
        /// id. A row is kept only if the user is authorised for it and its FVisible flags match the
        /// current edition and database. Ids keep their first-seen order, which follows the query's
        /// fnodeLevel, fseq sort.
        /// </summary>
        public List<string> GetObjectTypeFilter(Context ctx, string siteId, Boolean isOrgFilter)
        {
            string sql = "";
            // HTML5 clients filter detail rows on fhtmlstatus and every other client on fstatus;
            // the two queries are otherwise identical. The inner join to t_meta_objectType drops
            // detail rows whose object id has no object type.
            if (ctx.ClientType == ClientType.HTML5)
            {
                sql = string.Format(@"select a.fSubFuncID as Fsubsystemid,a.FVisible,a.fDetailfuncid as fid,a.fsubfuncid as fnodeparent, 2 as fnodeLevel, b.fname, a.Fnumber as fnumber,a.fseq,
                a.fobjectid,a.fpermissionitemid,a.FCUSTOMPARAMS,a.FAuthPMObjectTypeid
                from {1} a inner join {2} b
                on a.FDetailFuncID = b.FDetailfuncid and b.flocaleid = {0}
                inner join t_meta_objectType h on h.fid=a.fobjectid
                where a.fhtmlstatus ='1' and a.fpermissionitemid='{3}'
                order by fnodeLevel,fseq", ctx.UserLocale.LCID, "T_META_CONSOLEDETAIL", "T_META_CONSOLEDETAIL_L", "6e44119a58cb4a8e86f6c385e14a17ad");
            }
            else
            {
                sql = string.Format(@"select a.fSubFuncID as Fsubsystemid,a.FVisible,a.fDetailfuncid as fid,a.fsubfuncid as fnodeparent, 2 as fnodeLevel, b.fname, a.Fnumber as fnumber,a.fseq,
                a.fobjectid,a.fpermissionitemid,a.FCUSTOMPARAMS,a.FAuthPMObjectTypeid
                from {1} a inner join {2} b
                on a.FDetailFuncID = b.FDetailfuncid and b.flocaleid = {0}
                inner join t_meta_objectType h on h.fid=a.fobjectid
                where a.fstatus ='1' and a.fpermissionitemid='{3}'
                order by fnodeLevel,fseq", ctx.UserLocale.LCID, "T_META_CONSOLEDETAIL", "T_META_CONSOLEDETAIL_L", "6e44119a58cb4a8e86f6c385e14a17ad");
            }


            // A single proxy is created and reused for every row read below.
            SystemMenuProxy systemMenuProxy = new SystemMenuProxy(ctx);
            List<string> objectIds = new List<string>();
            using (IDataReader odr = DBUtils.ExecuteReader(ctx, sql))
            {
                while (odr.Read())
                {
                    String currentSubSysId = odr["Fsubsystemid"].ToString();
                    // Authorisation is tested before visibility. It uses the row's auth object
                    // type, its permission item and its subsystem, with isOrgFilter passed
                    // through.
                    if (!systemMenuProxy.IsAuthorisedObjectItem(systemMenuProxy.GetAuthPMObjectTypeId(odr), odr["fpermissionitemid"].ToString(), currentSubSysId, isOrgFilter))
                        continue;

                    if (!ConsoleDetailVisible(ctx, odr["FVisible"]))
                        continue;

                    if (Convert.ToInt32(odr["fnodeLevel"]) == 1 || Convert.ToInt32(odr["fnodeLevel"]) == 2)
                    {
                        string currentObjectId = odr["fobjectid"].ToString();
                        // Several detail functions can point at the same object id; this check
                        // keeps each id once.
                        if (!objectIds.Contains(currentObjectId))
                        {
                            objectIds.Add(currentObjectId);
                        }
                    }
                }
            }
            return objectIds;
        }

        /// <summary>
        /// 根据控制台设置的站点ID，获取其权限配置（提供给首页桌面）
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="siteId">站点ID（对应当前登录窗口URL中的mockSiteId参数，来源于桌面的设计中站点元数据）</param>
        /// <param name="allowDetailFuncIds">站点权限中允许的控制台功能能ID集合</param>
        /// <param name="allowSubFuncIds">站点权限中允许的控制台功能父节点ID集合</param>
        /// <returns>是否存在站点权限配置（为假时表示新建或指定的站点id不存在，详见配置。用户默认拥有该站点下的所有功能权限）</returns>
        private bool GetAllowDetailFunc(Context ctx, string siteId, out HashSet<string> allowDetailFuncIds, out HashSet<string> allowSubFuncIds)
        {
            // Both sets stay null on every path that returns false. Callers must check the return
            // value before touching them, as IsSiteAuthorisedDetailFunc does.
            allowSubFuncIds = null;
            allowDetailFuncIds = null;
            if (string.IsNullOrWhiteSpace(siteId))
            {
                return false;
            }
            string deploySlnId = null;
            // The key is site id and database id joined by an underscore; for example, site "S1"
            // on database "D9" gives "S1_D9". The same key is used for the scheme id and both id
            // sets.
            string cacheKey = string.Format("{0}_{1}", siteId, ctx.DBId);
            // A missing setting or "DB" in any letter case selects database mode. Any other value
            // falls through to the XML file mode below.
            string permissionBy = KDConfiguration.Current.GetAppSettingItemValue("SitePermissionBy");
            //当配置为DB或未配置该项（为了兼容）时，使用DB模式
            if (permissionBy == null || permissionBy.Equals("DB", StringComparison.OrdinalIgnoreCase))
            {
                IDBService dbService = ServiceHelper.GetService<IDBService>();

                // Without the permission table there is no scheme to read, so false is returned
                // and the site is treated as unrestricted.
                if (!DBUtils.IsExistTable(ctx, "T_SEC_SITEPERMISSION"))
                {
                    return false;
                }
                //试图从缓存中取方案id
                deploySlnId = GetDeploySlnKey(ctx, siteId, dbService);
                // GetDeploySlnKey returns an empty string when no scheme matches. That case
                // returns false, which leaves the site unrestricted.
                if (!string.IsNullOrWhiteSpace(deploySlnId))
                {
                    //方案id存在
                    //试图从缓存中取数据
                    allowSubFuncIds = CacheUtil.GetCache("SitePermission", "allowSubFuncIds", cacheKey) as HashSet<string>;
                    allowDetailFuncIds = CacheUtil.GetCache("SitePermission", "allowDetailFuncIds", cacheKey) as HashSet<string>;
                    // Both sets must be cached to count as a hit. If only one is present, both are
                    // rebuilt and cached again.
                    if (allowDetailFuncIds != null && allowSubFuncIds != null)
                    {
                        return true;
                    }

                    //根据站点权限方案，加载控制台功能
                    allowSubFuncIds = new HashSet<string>();
                    allowDetailFuncIds = new HashSet<string>();
                    // Both sets are freshly created just above, so they hold only the ids granted
                    // by this scheme.
                    LoadDetailFunc(ctx, allowDetailFuncIds, allowSubFuncIds, deploySlnId, dbService);
                    //将数据放入缓存
                    CacheUtil.SetCache("SitePermission", "allowSubFuncIds", cacheKey, allowSubFuncIds);
                    CacheUtil.SetCache("SitePermission", "allowDetailFuncIds", cacheKey, allowDetailFuncIds);
                    return true;
                }
                return false;

            }
            //除配置为DB外，默认配置为SLN（文件策略），使用此模式
            //试图从缓存中取中数据
            allowSubFuncIds = CacheUtil.GetCache("SitePermission", "allowSubFuncIds", cacheKey) as HashSet<string>;
            // File mode caches under the same site-and-database key. The file therefore is not
            // reread until these cache entries are gone.
            allowDetailFuncIds = CacheUtil.GetCache("SitePermission", "allowDetailFuncIds", cacheKey) as HashSet<string>;
            if (allowDetailFuncIds != null && allowSubFuncIds != null)
            {
                return true;
            }
            //从配置文件中加载
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"App_Data\SitePermission.xml");
            if (File.Exists(fileName))
            {
                //使用锁的原因是当数据缓存失效时，多用户同时访问，防止并发从文件中读取数据导致同一数据被重复添加的问题
                lock (this)
                {
                    // New sets are built inside the lock and only then placed in the cache. Other
                    // readers therefore never receive a set that is still being filled.
                    allowSubFuncIds = new HashSet<string>();
                    allowDetailFuncIds = new HashSet<string>();
                    LoadDetailFunc(fileName, allowDetailFuncIds, allowSubFuncIds);
                    CacheUtil.SetCache("SitePermission", "allowSubFuncIds", cacheKey, allowSubFuncIds);
                    CacheUtil.SetCache("SitePermission", "allowDetailFuncIds", cacheKey, allowDetailFuncIds);
                }
                return true;
            }
            // No file means no site restriction, so false is returned.
            return false;

        }

        /// <summary>
        /// 根据站点ID，取其权限方案ID
        /// </summary>
        /// <returns></returns>
        private string GetDeploySlnKey(Context ctx, string siteId, IDBService dbService)
        {
            // Resolves the active permission scheme for a site, caching the result per site and
            // database.
            string deploySln = null;
            string cacheKey = string.Format("{0}_{1}", siteId, ctx.DBId);
            string cachedSln = CacheUtil.GetCache("SitePermission", "deploySln", cacheKey) as String;
            if (cachedSln == null)
            {
                // Only rows with FFORBIDSTATUS 'A' count, and a FSITEID of '*' matches any site.
                // Among a wildcard row and an exact row, the one with the higher FPERMISSIONSTATUS
                // wins because of the descending sort and top 1.
                string strSql = "select top 1 FID,FPERMISSIONSTATUS from T_SEC_SITEPERMISSION Where FFORBIDSTATUS='A' And (FSITEID='*' OR FSITEID=@FSITEID) Order By FPERMISSIONSTATUS DESC";
                using (var reader = dbService.ExecuteReader(ctx, strSql, new List<SqlParam>() { new SqlParam("@FSITEID", KDDbType.AnsiString, siteId) }))
                {
                    while (reader.Read())
                    {
                        deploySln = reader["FID"].ToString();
                    }
                }
                // A miss is stored as an empty string rather than null. Later calls then find a
                // cached value and skip the query, so a scheme added afterwards is not seen while
                // that entry stays cached.
                if (deploySln == null)
                {
                    deploySln = "";
                }
                CacheUtil.SetCache("SitePermission", "deploySln", cacheKey, deploySln);

            }
            else
            {
                deploySln = cachedSln;
            }

            return deploySln;
        }

        /// <summary>
        /// 读入配置文件加载允许的控制台功能id
        /// </summary>
        /// <param name="file">配置文件名（包括路径）</param>
        /// <param name="allowDetailFuncIds">允许的控制台功能id集合</param>
        /// <param name="allowSubFuncIds">所有的功能父节点id集合</param>
        private void LoadDetailFunc(string file, HashSet<string> allowDetailFuncIds, HashSet<string> allowSubFuncIds)
        {
            // Clearing XmlResolver stops the document from fetching external DTDs or entities
            // while loading.
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(file);
            // Only Entry elements directly under the SitePermission root are read; other elements
            // are ignored.
            foreach (XmlNode entry in doc.SelectNodes("/SitePermission/Entry"))
            {
                //兼容1.0的格式
                if (entry.Attributes.Count >= 2)
                {
                    //旧格式出错，不提示
                    allowDetailFuncIds.Add(entry.Attributes["DetailFuncId"].Value);
                    // An entry with two or more attributes is read in the older attribute form:
                    // DetailFuncId and SubFuncId attributes, for example Entry DetailFuncId="D1"
                    // SubFuncId="S1". If either attribute is absent, reading .Value throws and the
                    // load fails.
                    if (!allowSubFuncIds.Contains(entry.Attributes["SubFuncId"].Value))
                    {
                        allowSubFuncIds.Add(entry.Attributes["SubFuncId"].Value);
                    }
                    continue;
                }
                // In the element form, child element names are matched case-insensitively and any
                // other child is ignored. An Entry with children SubFuncId S1 and DetailFuncId D1
                // adds S1 and D1 to the two sets.
                foreach (XmlNode item in entry.ChildNodes)
                {
                    if (item.Name.Equals("SubFuncId", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!allowSubFuncIds.Contains(item.InnerText))
                        {
                            allowSubFuncIds.Add(item.InnerText);
                        }
                    }
                    else if (item.Name.Equals("DetailFuncId", StringComparison.OrdinalIgnoreCase))
                    {
                        allowDetailFuncIds.Add(item.InnerText);
                    }
                }
            }
        }

        /// <summary>
        /// 根据站点权限方案，读入数据库加载允许的控制台功能id
        /// </summary>
        /// <param name="dbService"></param>
        /// <param name="deploySln">站点权限方案ID</param>
        /// <param name="allowDetailFuncIds">允许的控制台功能id集合</param>
        /// <param name="allowSubFuncIds">所有的功能父节点id集合</param>
        private void LoadDetailFunc(Context ctx, HashSet<string> allowDetailFuncIds, HashSet<string> allowSubFuncIds, string deploySln, IDBService dbService)
        {
            // The WHERE on d.FID discards the rows the left join would add without a match, so the
            // join acts as an inner join. FTYPE picks the grant level: 1 grants every detail
            // function under the row's top class, 2 one subsystem, 3 one sub function, and 4 one
            // detail function. For example, a row with FTYPE 3 and FSUBFUNCID X grants every
            // detail function under X.
            string sql = string.Format(@"select distinct subSys.FTOPCLASSID,subSys.FID as FSubSystemID,a.FSUBFUNCID,b.FDETAILFUNCID
                 from {0} a 
				 inner join {1} b on a.FSUBFUNCID=b.FSUBFUNCID
                 inner join {2} subSys on subSys.FID=a.FSUBSYSTEMID 
                 left  join {3} d on d.FTOPCLASSID=subSys.FTOPCLASSID
                 where d.FID=@SLNID  and (d.FTYPE=1 OR (d.FSUBSYSTEMID=subSys.FID And d.FTYPE=2) 
                 OR (d.FSUBFUNCID=b.FSUBFUNCID And d.FTYPE=3) OR (d.FDETAILFUNCID=b.FDETAILFUNCID And d.FTYPE=4) )
                 ", "T_META_CONSOLESUBFUNC", "T_META_CONSOLEDETAIL", "T_META_SUBSYSTEM", "T_SEC_SITEPERMISSIONDETAIL");
            using (var reader = dbService.ExecuteReader(ctx, sql, new List<SqlParam>() { new SqlParam("@SLNID", KDDbType.AnsiString, deploySln) }))
            {
                while (reader.Read())
                {
                    // The sets absorb duplicates, so a function granted by several scheme rows is
                    // stored once.
                    allowDetailFuncIds.Add(reader["FDETAILFUNCID"].ToString());
                    if (!allowSubFuncIds.Contains(reader["FSUBFUNCID"].ToString()))
                    {
                        allowSubFuncIds.Add(reader["FSUBFUNCID"].ToString());
                    }
                }
            }

        }

        /// <summary>
        /// 根据基础配置控制菜单是否可见（未根据组件包来控制）
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="visible"></param>
        /// <returns></returns>
        private bool ConsoleDetailVisible(Context ctx, object visible)
        {
            // A null or non-integer FVisible value means no restriction, and the function is
            // shown.
            int visibleInt = -1;
            if (visible == null)
            {
                return true;
            }
            if (!int.TryParse(visible.ToString(), out visibleInt))
            {
                return true;
            }

            // Required flags are collected here. There is one edition flag for multi-org or
            // non-standard contexts, and always exactly one database flag.
            HashSet<int> allowVisible = new HashSet<int>();

            // Multi-org takes precedence: a multi-org context requires OrgVisible only, and
            // Enterprise is required only when the context is neither multi-org nor standard
            // edition.
            if (ctx.IsMultiOrg)
            {
                allowVisible.Add(Convert.ToInt32(BOSEnums.Enum_ConsoleVisible.OrgVisible));
            }
            else if (!ctx.IsStandardEdition())
            {
                allowVisible.Add(Convert.ToInt32(BOSEnums.Enum_ConsoleVisible.Enterprise));
            }

            // Each database category maps to the single flag named in its branch; any category not
            // listed requires KingDBVisible.
            if (ctx.DatabaseCategory == Context.DataBaseCategory.ODBC)
            {
                allowVisible.Add(Convert.ToInt32(BOSEnums.Enum_ConsoleVisible.OracleVisible));
            }
            else if (ctx.DatabaseCategory == Context.DataBaseCategory.OtherDBMS)
            {
                allowVisible.Add(Convert.ToInt32(BOSEnums.Enum_ConsoleVisible.Sqlserver));
            }
            else
            {
                allowVisible.Add(Convert.ToInt32(BOSEnums.Enum_ConsoleVisible.KingDBVisible));
            }
            if (ListUtils.IsEmpty(allowVisible))
            {
                return true;
            }
            foreach (var item in allowVisible)
            {
                // The value is a bit mask, and every bit of every required flag must be set in it.
                // For example, with required flags 4 and 16, the value 20 passes and 4 fails.
                if (((item) & (visibleInt)) != item)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Each overload creates a new SystemMenuProxy per call and returns its answer unchanged.
        /// </summary>
        public bool IsAuthorisedObjectItem(Context ctx, string objectId, MainCFilterParameter mainConsoleParam)
        {
            SystemMenuProxy systemMenuProxy = new SystemMenuProxy(ctx);
            return systemMenuProxy.IsAuthorisedObjectItem(objectId, mainConsoleParam);
        }

        /// <summary>
        /// The auth object type comes from the row, while the permission item, subsystem and org
        /// filter come from mainConsoleParam.
        /// </summary>
        public bool IsAuthorisedObjectItem(Context ctx, DataRow dr, MainCFilterParameter mainConsoleParam)
        {
            SystemMenuProxy systemMenuProxy = new SystemMenuProxy(ctx);
            return systemMenuProxy.IsAuthorisedObjectItem(systemMenuProxy.GetAuthPMObjectTypeId(dr), mainConsoleParam.permissionItemId, mainConsoleParam.strSubSystemId, mainConsoleParam.isOrgFilter);
        }

        public bool IsAuthorisedObjectItem(Context ctx, string[] ids, string permissionItemId, string strSubSystemId = "", Boolean isOrgFilter = false)
        {
            SystemMenuProxy systemMenuProxy = new SystemMenuProxy(ctx);
            return systemMenuProxy.IsAuthorisedObjectItem(ids, permissionItemId, strSubSystemId, isOrgFilter);
        }

        /// <summary>
        /// Returns false only when a site permission configuration exists and does not list the
        /// detail function. An empty site id, a missing table, no scheme or no file all yield true.
        /// </summary>
        public bool IsSiteAuthorisedDetailFunc(Context ctx, string siteId, string detailFuncId)
        {

            //取所有的站点支持的功能点
            HashSet<string> allowDetailFuncIds, allowSubFuncIds;
            bool hasData = GetAllowDetailFunc(ctx, siteId, out allowDetailFuncIds, out allowSubFuncIds);
            if (hasData && !allowDetailFuncIds.Contains(detailFuncId))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The tree nodes are passed to the proxy, which returns its own list.
        /// </summary>
        public List<TreeNode> GetSystemTreeNodes(Context ctx, List<TreeNode> treeNodes, MainCFilterParameter mainConsoleParam)
        {
            SystemMenuProxy systemMenuProxy = new SystemMenuProxy(ctx);
            return systemMenuProxy.GetSystemTreeNodes(treeNodes);
        }

        /// <summary>
        /// 根据当前用户获取当前应该使用那个布局
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <returns>表单内部标识</returns>
        public int GetHtml5CardLayoutDataID(Context ctx)
        {
            // The result doubles as the FID of a shared default layout row in T_BAS_H5USERLAYOUT,
            // which CurrentUserIsUseDefaultH5CardLayout looks up.
            int cardLayoutDataNo = 0;
            IPermissionService perService = ServiceHelper.GetService<Contracts.IPermissionService>();
            List<UserType> userTypes = perService.GetUserTypes(ctx, true);
            IDataCenterService dataCenterService = ServiceHelper.GetService<Contracts.IDataCenterService>();
            bool isPublicCloud = dataCenterService.IsDeployAsPublicCloud(ctx);
            // Public cloud deployments use layout numbers 100 to 103, and other deployments use 0
            // to 3.
            if (isPublicCloud)
            {
                cardLayoutDataNo = 101;
                // A System user type overrides the user parameter and gets the NORMAL layout
                // number.
                if (userTypes.Contains(UserType.System))
                {
                    cardLayoutDataNo = 100;
                }
                else
                {
                    IUserParameterService userParamService = ServiceHelper.GetService<IUserParameterService>();
                    string currentUserSelectValue = userParamService.Load(ctx, " ", ctx.UserId, "UserIdSelectValue");
                    // The tests are substring matches checked in the order FIN, SALE, SUPPLY,
                    // NORMAL, so a value containing both "FIN" and "SALE" gets the FIN number. A
                    // value matching none keeps 101.
                    if (currentUserSelectValue.Contains("FIN"))
                    {
                        cardLayoutDataNo = 101;
                    }
                    else if (currentUserSelectValue.Contains("SALE"))
                    {
                        cardLayoutDataNo = 102;
                    }
                    else if (currentUserSelectValue.Contains("SUPPLY"))
                    {
                        cardLayoutDataNo = 103;
                    }
                    else if (currentUserSelectValue.Contains("NORMAL"))
                    {
                        cardLayoutDataNo = 100;
                    }
                }
            }
            else
            {
                if (userTypes.Contains(UserType.System))
                {
                    cardLayoutDataNo = 1;
                }
                else
                {
                    IUserParameterService userParamService = ServiceHelper.GetService<IUserParameterService>();
                    string currentUserSelectValue = userParamService.Load(ctx, " ", ctx.UserId, "UserIdSelectValue");
                    // Same order as the cloud branch, with FIN mapped to 0, SALE to 2, SUPPLY to 3
                    // and NORMAL to 1. A value matching none keeps 0.
                    if (currentUserSelectValue.Contains("FIN"))
                    {
                        cardLayoutDataNo = 0;
                    }
                    else if (currentUserSelectValue.Contains("SALE"))
                    {
                        cardLayoutDataNo = 2;
                    }
                    else if (currentUserSelectValue.Contains("SUPPLY"))
                    {
                        cardLayoutDataNo = 3;
                    }
                    else if (currentUserSelectValue.Contains("NORMAL"))
                    {
                        cardLayoutDataNo = 1;
                    }
                }
            }
            return cardLayoutDataNo;
        }

        /// <summary>
        /// 获取当前用户配置的H5首页
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="isDefault">是否为默认布局</param>
        /// <param name="isClearFPkId">是否清空内部标识</param>
        /// <returns>桌面动态对象</returns>
        public DynamicObject GetHtml5CardLayoutData(Context ctx, out bool isDefault, bool isClearFPkId = false)
        {
            DynamicObject cloneObj = null;
            isDefault = false;
            DynamicObjectCollection dyObj;
            // isDefault is true both when the default layout row is found and when no row exists
            // at all. In the no-row case the method returns null.
            isDefault = CurrentUserIsUseDefaultH5CardLayout(ctx, out dyObj);
            if ((dyObj != null) && (dyObj.Count > 0))
            {
                string formId = "BOS_H5UserLayout";
                FormMetadata meta = ServiceHelper.GetService<Contracts.IMetaDataService>().Load(ctx, formId, true) as FormMetadata;
                Contracts.IViewService viewService = ServiceFactory.GetViewService(ctx);
                // The query row only supplies FID; the full layout with its groups and cards is
                // loaded through the BOS_H5UserLayout form metadata.
                DynamicObject srcObj = viewService.LoadSingle(ctx, dyObj[0]["FID"], meta.BusinessInfo) as DynamicObject;
                // The caller gets a clone, so changes do not touch the loaded object. isClearFPkId
                // decides whether primary keys are cleared in that clone.
                cloneObj = OrmUtils.Clone(srcObj, false, isClearFPkId) as DynamicObject;
            }
            return cloneObj;
        }

        /// <summary>
        /// 当前用户是否使用默认布局
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="dyObj">动态对象集合</param>
        /// <returns>true使用默认布局</returns>
        public bool CurrentUserIsUseDefaultH5CardLayout(Context ctx, out DynamicObjectCollection dyObj)
        {
            bool isDefaultLayout = true;//默认true

            // cardId here is the layout number chosen for the user, used to find the shared
            // default row.
            int cardId = GetHtml5CardLayoutDataID(ctx);
            StringBuilder sbSql = new StringBuilder();
            sbSql.Clear();
            // A personal layout (FLAYOUTTYPE 0) sorts before the default (type 1). Among several
            // personal layouts, the highest FID wins. A user with no personal layout gets the
            // default row whose FID equals the layout number.
            sbSql.Append(string.Format(@"select top 1 * from T_BAS_H5USERLAYOUT where (FUSERID={0} AND FLAYOUTTYPE=0) OR (FID={1} AND FLAYOUTTYPE=1) ORDER BY FLAYOUTTYPE ASC,FID DESC ", ctx.UserId, cardId));
            dyObj = DBUtils.ExecuteDynamicObject(ctx, sbSql.ToString());
            if ((dyObj != null) && (dyObj.Count > 0))
            {
                // Returns false only when a personal layout was found. An empty result also yields
                // true, with dyObj left empty.
                if (dyObj[0]["FLAYOUTTYPE"].ToString() == "1")
                {
                    isDefaultLayout = true;
                }
                else
                {
                    isDefaultLayout = false;
                }
            }
            return isDefaultLayout;
        }

        /// <summary>
        /// 更新参数
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <param name="cardId">更新的卡片id</param>
        /// <param name="setting">更新的卡片参数</param>
        /// <param name="newCardId">无修改则返回原cardId（兼容老客户端）</param>
        /// <returns>是否更新成功</returns>
        public Boolean UpdateH5CardSetting(Context ctx, int cardId, String setting, out int newCardId)
        {
            newCardId = cardId; // 为了兼容不替换新id的老客户端

            long currentUserId = ctx.UserId;
            // Looks for card rows under the user's personal layouts only. If there are any, the
            // first branch handles the request; otherwise a personal copy is built from the loaded
            // layout below.
            string strSql = "select C.* from T_BAS_CARDDETAIL c,T_BAS_BUSINESSGROUP b,t_bas_h5userlayout l  WHERE l.FID=B.FID and b.FENTRYID=C.FENTRYID AND l.FLAYOUTTYPE=0 AND l.FUSERID="
                + currentUserId;
            DataSet ds = DBUtils.ExecuteDataSet(ctx, strSql);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                bool isRequestUpdate = false;
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    // Ids are compared as text. The first match gets its FPARAMETER updated in
                    // place and the method returns true, with newCardId left as the original id.
                    if (row["FDETAILID"].ToString() == cardId.ToString())
                    {
                        isRequestUpdate = true; //已找到卡片
                        string updateCardTpl = "update T_BAS_CARDDETAIL set FPARAMETER =@FPARAMETER WHERE FDETAILID=@FDETAILID";
                        DBUtils.Execute(ctx, updateCardTpl, new List<SqlParam>() {
                            new SqlParam("@FPARAMETER",KDDbType.String, setting),
                            new SqlParam("@FDETAILID",KDDbType.Int32, cardId)
                        });

                        return isRequestUpdate;
                    }
                }
                return isRequestUpdate; //没有找到返回false，由客户端load一次, Load 会走到下面的反序列化 处理
            }

            // This point is reached only when the user has no personal layout cards.
            bool isDefaultLayout = false;
            DynamicObject dyObj = GetHtml5CardLayoutData(ctx, out isDefaultLayout);
            // Primary keys are cleared in addObj so saving it creates new rows instead of
            // overwriting the default layout.
            DynamicObject addObj = OrmUtils.Clone(dyObj, false, true) as DynamicObject;  //clone 始终生产高版本的数据结构，做数据兼容

            // If the loaded layout was not the default (a personal layout holding no cards),
            // nothing is saved and false is returned.
            if (isDefaultLayout)//默认布局
            {
                // The copy is turned into a personal layout owned by the current user.
                addObj["FUserId_Id"] = currentUserId;
                addObj["LayoutNo"] = "UpdateH5CardAdd";
                addObj["LayoutType"] = "0";
                DynamicObjectCollection dyBusGroupCol = addObj["BUSINESSGROUP"] as DynamicObjectCollection;
                DynamicObjectCollection dyBusGroupCol2 = dyObj["BUSINESSGROUP"] as DynamicObjectCollection;
                if (dyBusGroupCol == null || dyBusGroupCol.Count <= 0)
                {
                    return false;
                }
                // If no card matches cardId, seq stays -1 and cardType stays empty. The copy is
                // still saved, but no new id is found below, so newCardId keeps the old value.
                int seq = -1; //记录修改的卡片在列表中的位置
                string cardType = "";
                for (int i = 0; i < dyBusGroupCol.Count; i++)
                {
                    DynamicObject dyBusGroup = dyBusGroupCol[i];
                    // The clone's ids were cleared, so matching uses the original collections at
                    // the same indexes. This relies on the clone keeping group and card order.
                    DynamicObject dyBusGroup2 = dyBusGroupCol2[i];
                    DynamicObjectCollection dyCardDetailCol = dyBusGroup["CARDDETAIL"] as DynamicObjectCollection;
                    DynamicObjectCollection dyCardDetailCol2 = dyBusGroup2["CARDDETAIL"] as DynamicObjectCollection;
                    if (dyCardDetailCol == null || dyCardDetailCol.Count <= 0)
                    {
                        return false;
                    }
                    for (int j = 0; j < dyCardDetailCol.Count; j++)
                    {
                        DynamicObject dyCardDetail = dyCardDetailCol[j];
                        // break leaves only the inner card loop; the remaining business groups are
                        // still scanned.
                        if (dyCardDetailCol2[j]["Id"].ToString() == cardId.ToString())
                        {
                            dyCardDetail["Parameter"] = setting; //替换修改的卡片参数
                            seq = Convert.ToInt32(dyCardDetail["SEQ"]);
                            cardType = dyCardDetail["CardType_Id"].ToString();
                            break;
                        }
                    }
                }
                // Saving returns the stored object, whose cards carry their newly assigned ids.
                Contracts.ISaveService saveService = ServiceFactory.GetSaveService(ctx);
                DynamicObject saveResult = saveService.Save(ctx, new DynamicObject[] { addObj })[0];
                DynamicObjectCollection newBusinessGroups = saveResult["BUSINESSGROUP"] as DynamicObjectCollection;
                foreach (DynamicObject broup in newBusinessGroups)
                {
                    DynamicObjectCollection carddetails = broup["CARDDETAIL"] as DynamicObjectCollection;
                    foreach (DynamicObject carddetail in carddetails)
                    {
                        //这里判断比较笨，建议接口如果有卡片类型+Seq组合联合值返回就更好判定。例如：BOS_H5ComFunsCard.1
                        //但目前到底层处理的地方就分散到服务端各个对象，所以这么判定最妥
                        if (carddetail["CardType_Id"].ToString() == cardType
                            && seq == Convert.ToInt32(carddetail["SEQ"])
                            && carddetail["Parameter"].ToString() == setting)
                        {
                            // A saved card counts as the edited one when its card type, SEQ and
                            // parameter text all match the values recorded above. If several cards
                            // match, the last one read wins.
                            newCardId = Convert.ToInt32(carddetail["Id"]);
                        }
                    }
                }
            }
            return isDefaultLayout;
        }

        /// <summary>
        /// 查找当前子系统下所有功能及功能下的界面
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="subSysId"></param>
        /// <returns></returns>
        public DataTable GetSystemSubFuncAndDetail(Context ctx, string subSysId)
        {
            // The query joins level 1 sub functions (parent '0', object id '*') with level 2
            // detail functions having fstatus '1' under the same subsystem. Names come in the
            // user's locale. Sorting by level then seq puts every sub function before any detail
            // row.
            string sql = @"select b.fsubfuncid as fid, '0' as fnodeparent, 
                 1 as fnodeLevel, b.fname,  a.fseq,'*' as fobjectid
                from T_META_CONSOLESUBFUNC a 
                inner join T_META_CONSOLESUBFUNC_L b
                on a.FSubFuncID = b.Fsubfuncid 
                where a.Fsubsystemid=@subSysId and  b.flocaleid = @flocaleid
                union
                select a.fDetailfuncid as fid,a.fsubfuncid as fnodeparent, 2 as fnodeLevel, b.fname, a.fseq,
                a.fobjectid
                from t_meta_consoledetail a 
                inner join t_meta_consoledetail_l b
                on a.FDetailFuncID = b.FDetailfuncid 
                inner join t_meta_objectType h on h.fid=a.fobjectid
                inner join T_META_CONSOLESUBFUNC c  on a.FSubFuncID=c.FSubFuncID
                where a.fstatus ='1'  and c.Fsubsystemid=@subSysId and  b.flocaleid = @flocaleid
                order by fnodeLevel,fseq";

            List<SqlParam> lstPars = new List<SqlParam>();
            lstPars.Add(new SqlParam("@subSysId", KDDbType.AnsiString, subSysId));
            lstPars.Add(new SqlParam("@flocaleid", KDDbType.Int32, ctx.UserLocale.LCID));


            // The first table of the data set holds the query result.
            DataSet ds = DBUtils.ExecuteDataSet(ctx, sql, lstPars);
            return ds.Tables[0];
        }

        /// <summary>
        /// 根据管控台功能ID获取卡片参数
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="id">管控台功能ID</param>
        /// <returns>卡片参数</returns>
        public string GetCommFuncCardParameterByID(Context ctx, int id)
        {
            string param = "";
            // Only common-function cards are searched, and the search is not limited to the
            // current user. If no row matches, an empty string is returned. If several match,
            // whichever row the database returns first is used.
            string sqlStr = "select fparameter from T_BAS_CARDDETAIL where fcardtype ='BOS_H5ComFunsCard' " +
                            "and fdetailid = " + id;
            using (var reader = DBUtils.ExecuteReader(ctx, sqlStr))
            {
                if (reader.Read())
                {
                    param = reader["fparameter"].ToString();
                }
            }
            return param;
        }

        /// <summary>
        /// 获取当前用户所有卡片中的功能包
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns>包</returns>
        public DataTable GetCurrentAllCommFuncCard(Context ctx)
        {
            // The current user's common-function cards across all their layouts, excluding the
            // layout numbered DefaultExtensionsLayoutData. The filter on tr.fcardtype drops
            // layouts without such cards, despite the left joins.
            string sqlStr = string.Format("select tr.fdetailid,tr.fentryid,tr.fparameter from T_BAS_H5USERLAYOUT th " +
                    "left join T_BAS_BUSINESSGROUP tb on th.FID = tb.FID " +
                    "left join T_BAS_CARDDETAIL tr on tr.fentryid = tb.fentryid WHERE th.fuserid={0} " +
                    "and tr.fcardtype = 'BOS_H5ComFunsCard' and TH.FLAYOUTNO <> 'DefaultExtensionsLayoutData'", ctx.UserId);
            DataSet dateSet = DBUtils.ExecuteDataSet(ctx, sqlStr);

            return dateSet.Tables[0];
        }

    }
}

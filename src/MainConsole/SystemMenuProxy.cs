/*
 * Decides which main-console menu nodes and permission items the current user may see, based on a
 * user type resolved once in the constructor. The constructor maps each of five user types to a
 * tree-filter delegate and a permission-list delegate, and GetSystemTreeNodes and
 * FilterDetailFuncByUserType dispatch through these by userType. An access check runs
 * IsAuthorisedObjectItem, then GetDetailFuncFilter, then GetAllowDetailFunc: console permission
 * rows are loaded from the database (cached five minutes through CacheUtil), filtered per user
 * type (cached in the HTTP session when there is one), and flattened into a per-instance set of
 * "object ID + permission item" strings. The _isOrgFilter field, set by IsAuthorisedObjectItem,
 * changes both the session key and how normal-user permissions are resolved, so it must be set
 * before those steps run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.Permission;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Objects.MainConsole;
using Kingdee.BOS.Core.Objects.Permission.Objects;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Util;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.MainConsole
{
    public class SystemMenuProxy
    {
        #region Constants
        /// <summary>
        /// Subsystem ID compared by IsWarnSystem and accepted by GetAdminsFuncList alongside the
        /// FormConst subsystem constants.
        /// </summary>
        const string WarnSubSystemId = "BW";
        #endregion

        /// <summary>
        /// Internal user categories. Their numeric values are the keys of both delegate
        /// dictionaries and part of the database-result cache key in GetBizObjectPermissionActions.
        /// </summary>
        public enum PrivateUserType
        {
            /// <summary>
            /// 一般用户
            /// </summary>
            NormalUser = 0,
            /// <summary>
            /// 管理员
            /// </summary>
            AdminUser = 1,
            /// <summary>
            /// 系统管理员
            /// </summary>
            SubAdminUser = 2,
            /// <summary>
            /// 二开开发人员
            /// </summary>
            Developer = 3,
            /// <summary>
            ///  系统管理员和普通用户
            /// </summary>
            NormalUserAndSubAdminUser = 4
        }

        /// <summary>
        /// Holds a PrivateUserType value as an int, and SetUserType overwrites it during
        /// construction. The field is public, so changing it later switches the delegates and cache
        /// keys used by later calls. A value other than the five registered ones makes
        /// GetSystemTreeNodes return null.
        /// </summary>
        public int userType = (int)SystemMenuProxy.PrivateUserType.NormalUser;
        protected Context Context;
        /// <summary>
        /// Assigned only for log users, where it holds the log-management subsystem; otherwise it
        /// stays null. IsAuthorisedObjectItem always builds its permission set from this field, and
        /// GetBizObjectPermissionActions keys a null or blank value as "all".
        /// </summary>
        protected string SubSystemId;

        /// <summary>
        /// User type to menu-tree filter. Each delegate receives the full tree and returns the tree
        /// that user type may see.
        /// </summary>
        private Dictionary<int, Func<List<TreeNode>, List<TreeNode>>> DictSystemTreeActions;
        /// <summary>
        /// User type to permission-list filter, consumed by FilterDetailFuncByUserType. The field
        /// is public, so callers can replace an entry.
        /// </summary>
        public Dictionary<int, Func<List<ObjectPermissionAction>, List<ObjectPermissionAction>>> DictFuncListActions;

        //不能交给各个子产品分配权限的非基础资料对象ID
        private List<string> adminExceptList = new List<string> { "BD_NEWSTAFF", "ORG_BillOrgChange", "ORG_BDOrgChange" };

        #region MethodsPublic

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ctx"></param>
        public SystemMenuProxy(Context ctx)
        {
            // Context must be assigned before SetUserType runs, because SetUserType reads
            // this.Context rather than its ctx argument.
            this.Context = ctx;
            SetUserType(ctx);
            // A log user is pinned to the log-management subsystem; every later permission set of
            // this instance is built for that subsystem only.
            if (UserSession.IsLogUser(ctx))//日志用户只使用日志管理子系统
            {
                SubSystemId = FormConst.SubSystem_LogManage;
            }
            //保存菜单树节点委托列表
            DictSystemTreeActions = new Dictionary<int, Func<List<TreeNode>, List<TreeNode>>>();
            // All five enum values are registered, so after construction the lookup in
            // GetSystemTreeNodes succeeds unless userType is changed from outside.
            DictSystemTreeActions.Add((int)PrivateUserType.AdminUser, GetAdminsTreeNodes);
            DictSystemTreeActions.Add((int)PrivateUserType.Developer, GetDevelopersTreeNodes);
            DictSystemTreeActions.Add((int)PrivateUserType.NormalUser, GetNormalUsersTreeNodes);
            DictSystemTreeActions.Add((int)PrivateUserType.NormalUserAndSubAdminUser, GetSubAdminsAndNormalUserTreeNodes);
            DictSystemTreeActions.Add((int)PrivateUserType.SubAdminUser, GetSubAdminsTreeNodes);
            //保存权限功能项委托列表
            DictFuncListActions = new Dictionary<int, Func<List<ObjectPermissionAction>, List<ObjectPermissionAction>>>();
            // These are the same five keys as the tree dictionary, so FilterDetailFuncByUserType
            // finds a delegate for every value SetUserType can assign.
            DictFuncListActions.Add((int)PrivateUserType.AdminUser, GetAdminsFuncList);
            DictFuncListActions.Add((int)PrivateUserType.Developer, GetDevelopersFuncList);
            DictFuncListActions.Add((int)PrivateUserType.NormalUser, GetNormalUserFuncList);
            DictFuncListActions.Add((int)PrivateUserType.NormalUserAndSubAdminUser, GetSubAdminsAndNormalUserFuncList);
            DictFuncListActions.Add((int)PrivateUserType.SubAdminUser, GetSubAdminsFuncList);
        }

        #region 权限缓存相关
        //按子系统缓存权限控制项字符串结果
        private Dictionary<string, HashSet<string>> SystemAuthorisedItems = new Dictionary<string, HashSet<string>>();

        /// <summary>
        /// 根据权限对象Id数组和控制点，判断权限
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="permissionItemId"></param>
        /// <param name="strSubSystemId"></param>
        /// <param name="isOrgFilter"></param>
        /// <returns></returns>
        public bool IsAuthorisedObjectItem(string[] ids, string permissionItemId, string strSubSystemId = "", bool isOrgFilter = false)
        {
            // Returns true as soon as any one object ID is authorised; an empty ids array yields
            // false.
            bool isAccessed = false;
            foreach (string objectId in ids)
            {
                // A fresh parameter object is built for each ID because the single-ID overload
                // appends the org ID to strSubSystemId in place. Reusing one object would add the
                // org ID again on every pass.
                MainCFilterParameter objPa = new MainCFilterParameter() { isOrgFilter = isOrgFilter, permissionItemId = permissionItemId, strSubSystemId = strSubSystemId };
                if (IsAuthorisedObjectItem(objectId, objPa))
                {
                    isAccessed = true;
                    break;
                }
            }
            return isAccessed;
        }
        /// <summary>
        /// Shared state: IsAuthorisedObjectItem writes it, and GetSessionKey and
        /// GetNormalUserFuncList read it. It therefore reflects the most recent check made on this
        /// instance.
        /// </summary>
        bool _isOrgFilter = false;
        /// <summary>
        /// 获取点击菜单项是否有权限
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="mainConsoleParam"></param>
        /// <returns></returns>
        public bool IsAuthorisedObjectItem(string objectId, MainCFilterParameter mainConsoleParam)
        {
            // Recorded before any loading, so the session key and normal-user resolution triggered
            // below see the same org-filter mode as this call.
            _isOrgFilter = mainConsoleParam.isOrgFilter;
            if (mainConsoleParam.isOrgFilter)
            {
                // Mutates the caller's parameter object so each organization gets its own cache
                // entry. For example, subsystem "X" under an organization whose ID is 100 becomes
                // key "X100".
                mainConsoleParam.strSubSystemId += this.Context.CurrentOrganizationInfo.ID;
            }
            // The set is loaded once per key for the lifetime of this instance. It is built from
            // the SubSystemId field, not from the key, so the key only separates cache entries.
            if (SystemAuthorisedItems.ContainsKey(mainConsoleParam.strSubSystemId) == false)
            {
                SystemAuthorisedItems[mainConsoleParam.strSubSystemId] = GetDetailFuncFilter(SubSystemId);
            }
            // Membership test on the concatenated string. For example, objectId "A" with
            // permissionItemId "B " checks "AB", since only the item is trimmed. A pair
            // concatenating to "**" passes whenever the set holds any permission.
            return SystemAuthorisedItems[mainConsoleParam.strSubSystemId].Contains(string.Format("{0}{1}", objectId, mainConsoleParam.permissionItemId.Trim()));
        }

        #endregion

        #region 菜单与权限过滤

        /// <summary>
        /// 获取菜单树
        /// </summary>
        /// <param name="treeNodes"></param>
        /// <returns></returns>
        public List<TreeNode> GetSystemTreeNodes(List<TreeNode> treeNodes)
        {
            // Dispatches on the current userType. The delegate result is returned directly, and
            // null means an unregistered type.
            if (DictSystemTreeActions.ContainsKey((int)userType))
                return DictSystemTreeActions[(int)userType].Invoke(treeNodes);
            return null;
        }
        public bool IsAdminsTreeNode(TreeNode node)
        {
            // The five top-level menu IDs treated as administrator menus. GetSubAdminsTreeNodes
            // repeats the same IDs inline, so the two lists must be changed together.
            return node.id == "Top60"
                || node.id == "Topb03d8f1dfed24018806e4c6fb48f4f56"
                || node.id == "Top6de46c17d89d4a0caf3a4c41f90ea8a3"
                || node.id == "Top45744283f76a455caeb6fc2357ca5130"
                || node.id == "Top5fb37929169733"
                ;

        }
        private List<TreeNode> GetAdminsTreeNodes(List<TreeNode> treeNodes)
        {
            // Top-level nodes other than the five administrator IDs are dropped. The kept ones are
            // rebuilt so the caller's nodes keep their own child lists. Only the list is new: the
            // child nodes themselves are shared with the input.
            List<TreeNode> menus = treeNodes
                .Where(p => IsAdminsTreeNode(p))
                .Select(p => new TreeNode
                {
                    id = p.id,
                    text = p.text,
                    parentid = p.parentid,
                    children = p.children.Where(p1 => IsSystemSettingSubSystem(p1.id)
                                                || IsSystemConsoleSeetingSubSystem(p1.id)
                                                || IsSystemManageSubSystem(p1.id)
                                                || IsYDSZSubSystem(p1.id)
                                                || IsMCSystemMenuSubSystem(p1.id)
                                                || IsBaseSubSystem(p1.id)
                                                || IsWarnSubSystem(p1.id)
                                                || IsCloudServiceSystem(p1.id)
                                                || IsDataWiseServiseSystem(p1.id)
                                                ).ToList(),//子菜单列表
                }).ToList();
            return menus;
        }

        private List<TreeNode> GetSubAdminsTreeNodes(List<TreeNode> treeNodes)
        {
            // Same five top-level IDs as IsAdminsTreeNode. Compared with the administrator filter,
            // this one leaves out the console-setting, base-data and warning children.
            List<TreeNode> menus = treeNodes.Where(p => p.id == "Top60"
                || p.id == "Topb03d8f1dfed24018806e4c6fb48f4f56"
                || p.id == "Top6de46c17d89d4a0caf3a4c41f90ea8a3"
                || p.id == "Top45744283f76a455caeb6fc2357ca5130"
                || p.id == "Top5fb37929169733")
                .Select(p => new TreeNode
                {
                    id = p.id,
                    text = p.text,
                    parentid = p.parentid,
                    children = p.children.Where(p1 => IsSystemSettingSubSystem(p1.id)
                                                       || IsYDSZSubSystem(p1.id)
                                                       || IsSystemManageSubSystem(p1.id)
                                                       || IsMCSystemMenuSubSystem(p1.id)
                                                       || IsCloudServiceSystem(p1.id)
                                                       || IsDataWiseServiseSystem(p1.id)
                                                       ).ToList()//子菜单列表
                }).ToList();
            return menus;
        }
        private List<TreeNode> GetDevelopersTreeNodes(List<TreeNode> treeNodes)
        {
            // Developers get the tree unchanged.
            return treeNodes;
        }
        private List<TreeNode> GetSubAdminsAndNormalUserTreeNodes(List<TreeNode> treeNodes)
        {
            // Users who are both sub-administrator and normal user get the tree unchanged; their
            // restriction happens in the permission list instead.
            return treeNodes;
        }
        private List<TreeNode> GetNormalUsersTreeNodes(List<TreeNode> treeNodes)
        {
            // Selects Top60 only to find which node to edit. The edits below change that node's
            // children inside the caller's tree.
            List<TreeNode> menus = treeNodes.Where(p => p.id == "Top60").ToList();
            foreach (TreeNode node in menus)
            {
                // Iterates backwards so RemoveAt does not shift the items still to be visited.
                for (int i = node.children.Count - 1; i >= 0; i--)
                {
                    string id = node.children[i].id;
                    // Base-data children are always kept for normal users.
                    if (IsBaseSubSystem(id))
                        continue;
                    //踢除非管理员不需要的子菜单
                    if (!IsInitializeSubSystem(id)
                        && !IsWarnSubSystem(id)
                        && !IsNeedSubSystem(id)
                        && !IsBussinessChangeSubSystem(id))
                    {
                        // Any child that is not initialization, warning, the "need" subsystem or
                        // business change is removed from the shared tree.
                        node.children.RemoveAt(i);
                    }
                }
            }
            // Returns the whole input list, not just the selected nodes, so top-level nodes other
            // than Top60 pass through unfiltered.
            return treeNodes;
        }
        /// <summary>
        /// 详细功能权限列表集合
        /// </summary>
        /// <param name="strSubSystemId">子系统ID，为空时取全部子系统</param>
        protected HashSet<string> GetDetailFuncFilter(string strSubSystemId = "")
        {
            // If the user-type filter produced null, this foreach throws, so the delegates must
            // return a list.
            List<ObjectPermissionAction> objectIdList = GetAllowDetailFunc(strSubSystemId);
            HashSet<string> set = new HashSet<string>();
            foreach (ObjectPermissionAction obj in objectIdList)
            {
                // Each entry is the permission Id followed by the trimmed InvName, matching the
                // string IsAuthorisedObjectItem builds. Duplicate actions, for example from the
                // combined user type, collapse into one entry.
                set.Add(string.Format("{0}{1}", obj.Id, obj.InvName.Trim()));
            }
            // Adds the "**" marker only when at least one permission exists, so an empty result
            // stays empty.
            if (set.Count > 0)
                set.Add("**");
            return set;
        }

        /// <summary>
        /// 获取菜单权限对象列表
        /// </summary>
        /// <param name="strSubSystemId">子系统ID，为空时取全部子系统</param>
        /// <returns></returns>
        private List<ObjectPermissionAction> GetAllowDetailFunc(string strSubSystemId = "")
        {
            // Loads the raw permission rows for the subsystem, then narrows them by user type.
            var allowSubSystem = GetBizObjectPermissionActions(strSubSystemId);
            return FilterDetailFuncByUserType(allowSubSystem);
        }
        /// <summary>
        /// 获取详细菜单分级记录
        /// </summary>
        /// <param name="lstObjectAction"></param>
        /// <returns></returns>
        protected virtual List<ObjectPermissionAction> FilterDetailFuncByUserType(List<ObjectPermissionAction> lstObjectAction)
        {
            List<ObjectPermissionAction> actions = null;
            // Reuses an already filtered list from the HTTP session when one exists. The session
            // key does not include the subsystem, so within one session the first filtered list is
            // returned for every subsystem.
            if (HttpContext.Current != null)
            {
                actions = (HttpContext.Current.Session[GetSessionKey()] as List<ObjectPermissionAction>);
            }
            if (actions == null)
            {
                // Only computes and stores a new list on a session miss. Outside a web request
                // there is no session, so the filter is rerun on every call.
                if (DictFuncListActions.ContainsKey((int)userType))
                {
                    actions = DictFuncListActions[(int)userType].Invoke(lstObjectAction);
                    SetSessionObjectActions(actions);
                }
            }
            return actions;
        }

        /// <summary>
        /// 详细菜单分级缓存Session
        /// </summary>
        /// <returns></returns>
        private string GetSessionKey()
        {
            // The key is made of the runtime type name and the context ID; in org-filter mode the
            // current organization ID is added as well.
            if (_isOrgFilter)
                return string.Format("{0}{1}{2}", GetType().FullName, this.Context.ContextId, this.Context.CurrentOrganizationInfo.ID);
            else
                return string.Format("{0}{1}", GetType().FullName, this.Context.ContextId);
        }
        /// <summary>
        /// session 访问详细菜单
        /// </summary>
        /// <param name="actions"></param>
        private void SetSessionObjectActions(List<ObjectPermissionAction> actions)
        {
            if (HttpContext.Current != null)
            {
                // Stores the filtered list, which may be null, under the same key GetSessionKey
                // produces for the current org-filter mode.
                HttpContext.Current.Session[GetSessionKey()] = actions;
            }
        }

        private List<ObjectPermissionAction> GetAdminsFuncList(List<ObjectPermissionAction> lstObjectAction)
        {
            // True only for the built-in administrator account.
            bool boolIsAdmin = this.Context.UserId == FormConst.AdministratorID;
            // Keeps actions from a fixed set of system subsystems and a fixed list of object IDs.
            // In subsystem "6002" three CMP objects are excluded. The final clause keeps
            // SEC_SOP_SETTING only for the built-in administrator.
            List<ObjectPermissionAction> lst = lstObjectAction.Where(p =>
                (StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.SubSystem_SysSetting)
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.SubSystem_OrgManange)
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.SubSystem_ConsoleSetting)
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, "SET")
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.SubSystem_YDSZ)
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.SubSystem_LogManage)
                || ((StringUtils.EqualsIgnoreCase(p.SubSystemId, "6002")
                && !StringUtils.EqualsIgnoreCase(p.Id, "BAS_CMPSchemeData")
                && !StringUtils.EqualsIgnoreCase(p.Id, "BAS_CMPItemData")
                && !StringUtils.EqualsIgnoreCase(p.Id, "BAS_CMPSchemeDataTotal")))
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.MC_DataCenter)
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.MC_HighAvailability)
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.MC_LicenseManagement)
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.MC_MultilanguageCenter)
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.MC_HealthCenter)
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.MC_CloudShisld)
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.MC_ClusterCenter)
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.MC_PerformanceManagement)
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.ML_BuildOnLine)
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, WarnSubSystemId)
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.SubSystem_MessagePlatform)
                || StringUtils.EqualsIgnoreCase(p.SubSystemId, "61e8cc1638d916")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_ImplimentationProject")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_SMImplementation")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_ERPImplProject")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_CreateOrg")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_MULTIORGIMPLGUIDE")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_USERAUTHORIZEIMPLGUIDE")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_QUICKSTART")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_BDMap")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_WiseBDMap")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_BsBaseDataSync")
                || StringUtils.EqualsIgnoreCase(p.Id, "Bas_BillEDIMap")
                || StringUtils.EqualsIgnoreCase(p.Id, "Bas_WiseBillEDIMap")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_WiseBaseDataSync")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_BDExcuteStatus")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_StartIntegrateBill")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_BillMap")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_WiseBillMap")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_BsBillMap")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_DBConnection")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_ExcuteStatus")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_BsBillMapDataRule")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_WiseSyncSolution")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_WiseSyncGuide")
                || StringUtils.EqualsIgnoreCase(p.Id, "BD_MaterialImgStorageTransfer")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_BaseDataMapResult")
                || StringUtils.EqualsIgnoreCase(p.Id, "WMS_StockLocHMIConfig")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_SHRConfig")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_BsBaseDataSyncPlan")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_SELFWORKBENCH")
                || StringUtils.EqualsIgnoreCase(p.Id, "CS_CloudServiceMain")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_IntelligenceDataService")
                || StringUtils.EqualsIgnoreCase(p.Id, "BAS_VisualIdentityService"))
                && ((!boolIsAdmin && StringUtils.EqualsIgnoreCase(p.Id, "SEC_SOP_SETTING") == false) || boolIsAdmin != false)).ToList();
            // The sub-administrator permission parameter decides whether these actions are further
            // checked against assigned permissions.
            var sysAdminService = ServiceHelper.GetService<IPermissionParameteService>();
            SysAdminPermissionParameterSetting sysAdminSettings = sysAdminService.GetSysAdminParameterSetting(this.Context);
            if (sysAdminSettings!=null && sysAdminSettings.IsEnableSubAdminPermission)
            {
                // Custom-controlled actions are kept only if granted; the others pass unchanged.
                // See FunActionListAuthedPermission.
                lst = FunActionListAuthedPermission(lst);
            }
            return lst;
        }

        private List<ObjectPermissionAction> GetDevelopersFuncList(List<ObjectPermissionAction> lstObjectAction)
        {
            // Developers receive every loaded action.
            return lstObjectAction;
        }

        private List<ObjectPermissionAction> GetSubAdminsFuncList(List<ObjectPermissionAction> lstObjectAction)
        {
            bool boolIsAdmin = this.Context.UserId == FormConst.AdministratorID;
            // && binds tighter than ||, so the SEC_OnlineUserList exclusion applies only to
            // system-setting actions. Console-setting actions pass the second clause only as
            // BAS_ImportantNotice, which the third clause then excludes. Together this removes all
            // console-setting items, and SEC_SOP_SETTING again stays only for the built-in
            // administrator.
            List<ObjectPermissionAction> lst = lstObjectAction.Where(p =>
                        (StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.SubSystem_SysSetting) && !StringUtils.EqualsIgnoreCase(p.Id, "SEC_OnlineUserList")
                            || StringUtils.EqualsIgnoreCase(p.SubSystemId, "SET")
                            || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.SubSystem_YDSZ)
                            || StringUtils.EqualsIgnoreCase(p.SubSystemId, "005056946826885011e422cbe7df5c35")
                            || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.SubSystem_MessagePlatform)
                            || StringUtils.EqualsIgnoreCase(p.Id, FormConst.SubSystem_CloudService)
                            || StringUtils.EqualsIgnoreCase(p.Id, FormConst.SubSystem_DataWiseServise)
                            || StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.SubSystem_Warn)  //预警
                            )
                        && (!IsSystemConsoleSeetingSubSystem(p.SubSystemId) || StringUtils.EqualsIgnoreCase(p.Id, "BAS_ImportantNotice"))
                        && (!StringUtils.EqualsIgnoreCase(p.Id, "BAS_ImagePageView")
                            && !StringUtils.EqualsIgnoreCase(p.Id, "BAS_ImportantNotice")
                            && !StringUtils.EqualsIgnoreCase(p.Id, "BAS_BROADCASTMSG")
                            && !StringUtils.EqualsIgnoreCase(p.Id, "BAS_SHRConfig")
                            && !StringUtils.EqualsIgnoreCase(p.Id, "BAS_InvoiceCloudConfig")
                            && !StringUtils.EqualsIgnoreCase(p.Id, "BAS_SHRLogList")
                            ) && ((!boolIsAdmin && StringUtils.EqualsIgnoreCase(p.Id, "SEC_SOP_SETTING") == false) || boolIsAdmin != false)).ToList();
            // When sub-administrator permission is enabled, the sub-administrator's own list is
            // checked against granted permissions.
            var sysAdminService = ServiceHelper.GetService<IPermissionParameteService>();
            SysAdminPermissionParameterSetting sysAdminSettings = sysAdminService.GetSysAdminParameterSetting(this.Context);
            if (sysAdminSettings != null && sysAdminSettings.IsEnableSubAdminPermission)
            {
                //启用系统管理员权限控制,权限分配菜单
                lst = FunActionListAuthedPermission(lst);
                //直接生效的菜单
                List<ObjectPermissionAction> lstAdminObjectAction = GetAdminsFuncList(lstObjectAction);
                lst.AddRange(lstAdminObjectAction);
            }
            return lst;
        }
        private List<ObjectPermissionAction> GetNormalUserFuncList(List<ObjectPermissionAction> lstObjectAction)
        {
            // The actions that are not system-setting, "SET" or YDSZ, and not
            // BAS_InvoiceCloudConfig, are passed to IPermissionService.GetAllowFuncList, and
            // whatever it returns is the user's list.
            List<ObjectPermissionAction> lst = new List<ObjectPermissionAction>();
            IPermissionService service = ServiceHelper.GetService<IPermissionService>();

            // With org filtering, permissions are resolved for the current organization ID;
            // otherwise the call passes -99.
            if (_isOrgFilter)
            {
                lst.AddRange(service.GetAllowFuncList(this.Context, lstObjectAction.Where(p =>
                        !StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.SubSystem_SysSetting)
                        && !StringUtils.EqualsIgnoreCase(p.SubSystemId, "SET")
                        && !StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.SubSystem_YDSZ)
                        && !StringUtils.EqualsIgnoreCase(p.Id, "BAS_InvoiceCloudConfig")).ToList(), this.Context.CurrentOrganizationInfo.ID));
            }
            else
            {
                lst.AddRange(service.GetAllowFuncList(this.Context, lstObjectAction.Where(p =>
                        !StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.SubSystem_SysSetting)
                        && !StringUtils.EqualsIgnoreCase(p.SubSystemId, "SET")
                        && !StringUtils.EqualsIgnoreCase(p.SubSystemId, FormConst.SubSystem_YDSZ)
                        && !StringUtils.EqualsIgnoreCase(p.Id, "BAS_InvoiceCloudConfig")).ToList(), -99));
            }
            return lst;
        }
        private List<ObjectPermissionAction> GetSubAdminsAndNormalUserFuncList(List<ObjectPermissionAction> lstObjectAction)
        {
            // Union of the sub-administrator and normal-user results; overlapping actions appear
            // twice until GetDetailFuncFilter deduplicates them.
            List<ObjectPermissionAction> lst = new List<ObjectPermissionAction>();
            lst.AddRange(GetSubAdminsFuncList(lstObjectAction));
            lst.AddRange(GetNormalUserFuncList(lstObjectAction));
            return lst;
        }

        /// <summary>
        /// 获取子系统下的权限项目列表
        /// </summary>
        /// <returns></returns>
        protected virtual List<ObjectPermissionAction> GetBizObjectPermissionActions(string strSubSystemId)
        {
            // A blank subsystem means all subsystems. For example, an HTML client of user type 1
            // with no subsystem gives the key "all-HTML-1".
            string subSystemKey = string.IsNullOrWhiteSpace(strSubSystemId) ? "all" : strSubSystemId;
            string cacheKeyName = string.Format("{0}-{1}-{2}", subSystemKey, this.Context.ClientType.ToString(), userType.ToString());

            string category = "GetBizObjectPermissionActions";

            // The cache is shared per account area and expires after five minutes (see SetCache
            // below). Callers get the cached list itself, so changing it would affect later
            // callers.
            List<ObjectPermissionAction> cacheData = CacheUtil.GetCache(this.Context.GetAreaCacheKey(), category, cacheKeyName) as List<ObjectPermissionAction>;
            if (cacheData != null)
            {
                return cacheData;
            }

            string sql;
            // Non-HTML clients use fstatus; HTML clients use fhtmlstatus instead.
            string strWhere = " a.fstatus ='1' ";
            if (this.Context.ClientType == ClientType.HTML)
            {
                strWhere = " a.fhtmlstatus ='1' ";
            }

            if (userType.Equals((int)PrivateUserType.AdminUser))
            {
                // Administrators do not get base-data types whose strategy type is 2 or 3 or whose
                // data type is 1, nor the objects in adminExceptList. The list is quoted inline as
                // ('BD_NEWSTAFF','ORG_BillOrgChange','ORG_BDOrgChange').
                strWhere += " and a.fobjectid not in(select FBASEDATATYPEID from T_META_BASEDATATYPE where FSTRATEGYTYPE=2 or FSTRATEGYTYPE=3 or FDATATYPE = 1) and a.fobjectid not in('" + string.Join("','", adminExceptList) + "')";
            }
            var sysAdminService = ServiceHelper.GetService<IPermissionParameteService>();
            SysAdminPermissionParameterSetting sysAdminSettings = sysAdminService.GetSysAdminParameterSetting(this.Context);
            // A missing setting is treated the same as disabled sub-administrator permission.
            if (sysAdminSettings == null || sysAdminSettings.IsEnableSubAdminPermission == false)
            {
                if (userType.Equals((int)PrivateUserType.SubAdminUser)
                    || userType.Equals((int)PrivateUserType.NormalUserAndSubAdminUser))
                {
                    // In that case sub-administrator types lose the organization-related and
                    // cloud-clear sub-functions listed here.
                    strWhere += string.Format(" AND a.fsubfuncid not in('{0}','1901','1902','{1}','{2}','{3}','{4}')", FormConst.SubFunc_Organization, FormConst.SubFunc_OrgChange, FormConst.SubFunc_OrgRelation, FormConst.SubFunc_OrgFastOpen, FormConst.SubFunc_CloudClearService);
                }
            }
            List<SqlParam> paramList = new List<SqlParam>();
            if (StringUtils.IsEmpty(strSubSystemId))
            {
                // All-subsystem form: no parameter is needed, and rows are ordered by subsystem.
                sql = string.Format(@"select distinct a.fobjectid,a.FAuthPMObjectTypeId, a.FPermissionItemid,b.Fsubsystemid,c.fpermissioncontrol
                from {0} a 
                inner join {1} b on a.FSUBFUNCID=b.FSUBFUNCID 
                left join {3} c on a.fobjectid=c.fobjecttypeid where {2} order by b.Fsubsystemid "
                    , "T_META_CONSOLEDETAIL", "T_META_CONSOLESUBFUNC", strWhere, "t_SEC_ObjectTypePermission");
            }
            else
            {
                // Single-subsystem form. The ID is bound as a parameter, while strWhere is built
                // only from constants and FormConst values.
                sql = string.Format(@"select distinct a.fobjectid,a.FAuthPMObjectTypeId, a.FPermissionItemid,b.Fsubsystemid ,c.fpermissioncontrol
                from {0} a inner join {1} b on a.FSUBFUNCID=b.FSUBFUNCID left join {3} c on a.fobjectid=c.fobjecttypeid where {2} 
                    and b.Fsubsystemid = @Fsubsystemid", "T_META_CONSOLEDETAIL", "T_META_CONSOLESUBFUNC", strWhere, "t_SEC_ObjectTypePermission");
                paramList.Add(new SqlParam("@Fsubsystemid", KDDbType.AnsiString, strSubSystemId));
            }

            List<ObjectPermissionAction> objectActions = new List<ObjectPermissionAction>();
            IDBService dbService = ServiceHelper.GetService<IDBService>();
            // Each row expands into one action per authorising object ID, so a row can produce
            // several actions.
            using (IDataReader reader = dbService.ExecuteReader(this.Context, sql, paramList))
            {
                while (reader.Read())
                {
                    string[] fAuthPMObjectTypeId = GetAuthPMObjectTypeId(reader);
                    object permission = reader["fpermissioncontrol"];
                    // A missing control value from the left join becomes level 0.
                    int _level = (permission == DBNull.Value) ? 0 : Convert.ToInt32(permission);
                    string fsubsystemid = reader["FSubSystemID"].ToString();
                    string fpermissionitemids = reader["FPermissionItemId"].ToString();

                    // For example, FAuthPMObjectTypeId "A;B" yields two actions that share the
                    // row's subsystem, level and permission items.
                    foreach (string s in fAuthPMObjectTypeId)
                    {
                        var item = new ObjectPermissionAction(s, fsubsystemid, _level, fpermissionitemids);
                        objectActions.Add(item);
                    }
                }
                reader.Close();
            }
            // The list is cached even when empty, so a query with no rows is not repeated for five
            // minutes.
            CacheUtil.SetCache(this.Context.GetAreaCacheKey(), category, cacheKeyName, objectActions, new TimeSpan(0, 5, 0));
            return objectActions;
        }

        /// <summary>
        /// 获取权限对象，基础资料类子产品的功能权限不是分配到菜单上，而是分配到对象上
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public string[] GetAuthPMObjectTypeId(IDataReader dr)
        {
            // Reads the same two columns as the DataRow overload, so query results and data tables
            // expand the same way.
            string objectId = dr["FObjectId"].ToString();
            object objAuthPMObjectTypeId = dr["FAuthPMObjectTypeId"];
            return GetAuthPMObjectTypeId(objectId, objAuthPMObjectTypeId);
        }
        public string[] GetAuthPMObjectTypeId(DataRow dr)
        {
            string objectId = dr["FObjectId"].ToString();
            object objAuthPMObjectTypeId = dr["FAuthPMObjectTypeId"];
            return GetAuthPMObjectTypeId(objectId, objAuthPMObjectTypeId);
        }
        /// <summary>
        /// 如果没有权限对象ID，只赋值当前Id
        /// 如果有授权对象Id，则把 对应的Id一起作为返回值数组
        /// </summary>
        /// <param name="strObjectId"></param>
        /// <param name="objAuthPMObjectTypeId"></param>
        /// <returns></returns>
        private string[] GetAuthPMObjectTypeId(string strObjectId, object objAuthPMObjectTypeId)
        {
            // Without an authorising object, the menu object's own ID is the only permission
            // target.
            if (objAuthPMObjectTypeId == DBNull.Value || ObjectUtils.IsNullOrEmptyOrWhiteSpace(objAuthPMObjectTypeId))
            {
                return new string[] { strObjectId };
            }
            string strObjTypeId = objAuthPMObjectTypeId.ToString();
            // Splits on ';' without removing empty parts, so "A;" yields "A" and an empty string.
            return strObjTypeId.Split(new char[] { ';' });
        }
        #endregion

        /// <summary>
        /// 预警子系统
        /// </summary>
        /// <param name="subsystemid"></param>
        /// <returns></returns>
        protected bool IsWarnSystem(string subsystemid)
        {
            // Compares with the class constant, whereas IsWarnSubSystem compares with
            // FormConst.SubSystem_Warn.
            return StringUtils.EqualsIgnoreCase(WarnSubSystemId, subsystemid);
        }
        /// <summary>
        /// 基础资料
        /// </summary>
        /// <param name="subsystemid"></param>
        /// <returns></returns>
        protected bool IsBaseSubSystem(string subsystemid)
        {
            // "6002" is the same base-data subsystem that GetAdminsFuncList treats specially.
            return StringUtils.EqualsIgnoreCase("6002", subsystemid);
        }
        /// <summary>
        /// 初始化设置子系统
        /// </summary>
        /// <param name="subsystemid"></param>
        /// <returns></returns>
        protected bool IsInitializeSubSystem(string subsystemid)
        {
            return StringUtils.EqualsIgnoreCase(FormConst.SubSystem_Initialize, subsystemid);
        }
        /// <summary>
        /// 预警子系统
        /// </summary>
        /// <param name="subsystemid"></param>
        /// <returns></returns>
        protected bool IsWarnSubSystem(string subsystemid)
        {
            return StringUtils.EqualsIgnoreCase(FormConst.SubSystem_Warn, subsystemid);
        }
        /// <summary>
        /// 需求子系统
        /// </summary>
        /// <param name="subsystemid"></param>
        /// <returns></returns>
        protected bool IsNeedSubSystem(string subsystemid)
        {
            return StringUtils.EqualsIgnoreCase(FormConst.SubSystem_Need, subsystemid);
        }
        /// <summary>
        /// 业务数据变更子系统
        /// </summary>
        /// <param name="subsystemid"></param>
        /// <returns></returns>
        protected bool IsBussinessChangeSubSystem(string subsystemid)
        {
            return StringUtils.EqualsIgnoreCase(FormConst.SubSystem_BussinessChange, subsystemid);
        }
        /// <summary>
        /// 是否为系统菜单的子菜单
        /// </summary>
        /// <param name="subsystemid"></param>
        /// <returns></returns>
        protected bool IsMCSystemMenuSubSystem(string subsystemid)
        {
            // True for any of the eight management-center subsystems. GetAdminsFuncList checks
            // these plus ML_BuildOnLine separately.
            bool result = StringUtils.EqualsIgnoreCase(subsystemid, FormConst.MC_DataCenter)
                        || StringUtils.EqualsIgnoreCase(subsystemid, FormConst.MC_LicenseManagement)
                        || StringUtils.EqualsIgnoreCase(subsystemid, FormConst.MC_PerformanceManagement)
                        || StringUtils.EqualsIgnoreCase(subsystemid, FormConst.MC_MultilanguageCenter)
                        || StringUtils.EqualsIgnoreCase(subsystemid, FormConst.MC_HealthCenter)
                        || StringUtils.EqualsIgnoreCase(subsystemid, FormConst.MC_CloudShisld)
                        || StringUtils.EqualsIgnoreCase(subsystemid, FormConst.MC_HighAvailability)
                        || StringUtils.EqualsIgnoreCase(subsystemid, FormConst.MC_ClusterCenter);
            return result;
        }
        /// <summary>
        /// 是否是系统管理菜单 "SET"
        /// </summary>
        /// <param name="subsystemid"></param>
        /// <returns></returns>
        protected bool IsSystemManageSubSystem(string subsystemid)
        {
            // The "SET" literal is also compared inline in the permission filters.
            return StringUtils.EqualsIgnoreCase("SET", subsystemid);
        }
        /// <summary>
        /// 是否YDSZ子系统
        /// </summary>
        /// <param name="subsystemid"></param>
        /// <returns></returns>
        protected bool IsYDSZSubSystem(string subsystemid)
        {
            return StringUtils.EqualsIgnoreCase(FormConst.SubSystem_YDSZ, subsystemid);
        }
        /// <summary>
        /// 是否是系统设置菜单
        /// </summary>
        /// <param name="subsystemid"></param>
        /// <returns></returns>
        protected bool IsSystemSettingSubSystem(string subsystemid)
        {
            return StringUtils.EqualsIgnoreCase(FormConst.SubSystem_SysSetting, subsystemid);
        }
        /// <summary>
        /// 控制台设置菜单
        /// </summary>
        /// <param name="subsystemid"></param>
        /// <returns></returns>
        protected bool IsSystemConsoleSeetingSubSystem(string subsystemid)
        {
            return StringUtils.EqualsIgnoreCase(FormConst.SubSystem_ConsoleSetting, subsystemid);
        }
        /// <summary>
        /// 云服务子系统
        /// </summary>
        /// <param name="subsystemid"></param>
        /// <returns></returns>
        protected bool IsCloudServiceSystem(string subsystemid)
        {
            return StringUtils.EqualsIgnoreCase(FormConst.SubSystem_CloudService, subsystemid);
        }
        /// <summary>
        /// 数据智能服务子系统
        /// </summary>
        /// <param name="subsystemid"></param>
        /// <returns></returns>
        protected bool IsDataWiseServiseSystem(string subsystemid)
        {
            return StringUtils.EqualsIgnoreCase(FormConst.SubSystem_DataWiseServise, subsystemid);
        }
        #endregion

        #region Functions

        private void SetUserType(Context ctx)
        {
            // The user type comes from the permission service for this context.
            IPermissionService ps = ServiceHelper.GetService<IPermissionService>();
            List<UserType> userTypes = ps.AbtainUserType(this.Context);
            // More than one type is always treated as the combined
            // sub-administrator-and-normal-user category, whatever the types are.
            if (userTypes.Count > 1)
            {
                userType = (int)PrivateUserType.NormalUserAndSubAdminUser; //系统管理员+普通用户
                return;
            }
            // A single entry is required here; with an empty list, indexing entry 0 throws.
            if (userTypes[0] == UserType.SuperAdministrator)
            {
                userType = (int)PrivateUserType.AdminUser;
                return;
            }else if (userTypes[0] == UserType.SubAdministrator)
            {
                userType = (int)PrivateUserType.SubAdminUser;
                return;
            }
            // Any other single type, such as a developer, falls back to normal user, so the
            // Developer value is never assigned here.
            userType = (int)PrivateUserType.NormalUser;
        }



        private List<ObjectPermissionAction> FunActionListAuthedPermission(List<ObjectPermissionAction> lst)
        {
            // Only custom control points are checked with the permission service; everything else
            // is accepted as is.
            IPermissionService ps = ServiceHelper.GetService<IPermissionService>();
            List<ObjectPermissionAction> customFuncobActions = new List<ObjectPermissionAction>();
            List<ObjectPermissionAction> noneCustomFuncobActions = new List<ObjectPermissionAction>();
            foreach (ObjectPermissionAction fuAction in lst)
            {
                // 权限控制为1且指明了InvName，是自定义权限控制点，需要验证之
                if (fuAction.PermissionControl == 1
                    && !string.IsNullOrWhiteSpace(fuAction.InvName))
                {
                    customFuncobActions.Add(fuAction);
                }
                else
                {
                    noneCustomFuncobActions.Add(fuAction);
                }
            }

            {
                // Checks the custom actions with the value -99 in the organization position, the
                // same value the non-org normal-user path passes.
                List<ObjectPermissionAction> allowObjects = ps.GetAllowFuncList(
                    this.Context,
                    customFuncobActions,
                    -99);

                {
                    List<ObjectPermissionAction> acceptList = new List<ObjectPermissionAction>();
                    // Non-custom actions come first in the result, in their original order.
                    if (!ListUtils.IsEmpty(noneCustomFuncobActions)) acceptList.AddRange(noneCustomFuncobActions);
                    // Then every action whose Id and InvName both match a granted item, compared
                    // case-insensitively, is added in the order of lst. Because lst also holds the
                    // non-custom actions, one of them that matches a granted item is added twice.
                    foreach (var action in lst)
                    {
                        foreach (var _accept in allowObjects)
                        {
                            if (StringUtils.EqualsIgnoreCase(_accept.Id, action.Id)
                                && StringUtils.EqualsIgnoreCase(_accept.InvName, action.InvName))
                            {
                                acceptList.Add(action);
                                break;
                            }
                        }
                    }
                    return acceptList;
                }
            }
        }
        private HashSet<string> GetNoAllowObjectIds(
            List<ObjectPermissionAction> funContorlList,
            List<ObjectPermissionAction> allowPermissionObjects)
        {
            // Collects the IDs of control actions that have no granted counterpart, matching on Id
            // only and ignoring InvName.
            HashSet<string> noAllowPermissionIds = new HashSet<string>();

            // With nothing granted, every control action's ID is returned.
            if (ListUtils.IsEmpty(allowPermissionObjects))
            {
                foreach (var action in funContorlList)
                {
                    noAllowPermissionIds.Add(action.Id);
                }
                return noAllowPermissionIds;
            }

            foreach (var action in funContorlList)
            {
                bool hasAdded = false;
                foreach (var _accept in allowPermissionObjects)
                {
                    if (StringUtils.EqualsIgnoreCase(_accept.Id, action.Id))
                    {
                        hasAdded = true;
                        break;
                    }
                }
                // The HashSet keeps each unmatched ID once, even when several actions share it.
                if (!hasAdded) noAllowPermissionIds.Add(action.Id);
            }

            return noAllowPermissionIds;
        }

        #endregion

    }

}

/*
 * Builds and maintains the current user's list of favourite ("often used") functions, plus a
 * separate list of cloud app items, by reading and writing the function tables directly with SQL.
 * The read methods return DataTables that join each favourite to its console detail, localized
 * names and permission settings, and append light-analysis rows to them by column position.
 * VerficationFunctionList then trims such a table to rows the user may open. The two Init methods
 * seed favourites from suggested functions or from the user's roles, number them from
 * GetMinUnUsedSeq and save them through the save service. The delete and edit helpers pass every
 * string value through EscapeSqlValue, EscapeSqlList or JoinSqlValues before formatting it into
 * SQL.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.App.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS;
using System.Data;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Core.Metadata.SystemElement;
using Kingdee.BOS.Core.Metadata;

namespace Kingdee.BOS.App.Core
{
    /// <summary>
    /// Holds no fields, so each call works only from its Context (user id, locale, client type,
    /// multi-org flag) and the database.
    /// </summary>
    public class UserOftenFuncService : IUserOftenFuncService
    {
        /// <summary>
        /// 检查收藏夹记录是否需要界面。若没有权限，则删除指定功能
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="funcList"></param>
        /// <param name="allHasPermissionObjectTypes"></param>
        /// <returns></returns>
        public DataTable VerficationFunctionList(Context ctx, DataTable funcList, HashSet<string> allHasPermissionObjectTypes)
        {
            // A null or empty table is returned as given. Otherwise the kept rows are returned as
            // a new table built from DefaultView.
            if (funcList != null && funcList.Rows.Count > 0)
            {
                DataRow curRow;
                // index follows the current row's position in funcList.DefaultView, while i walks
                // funcList.Rows. Each Delete drops the row from the view, so index steps back by
                // one to stay aligned with the next row.
                int index = -1;
                for (int i = 0; i < funcList.Rows.Count; i++)
                {

                    index++;

                    curRow = funcList.Rows[i];

                    // 对象表单标识为空说明此功能没有打开界面
                    if (StringUtils.IsEmpty(curRow["FDetailFuncId"].ToString()))
                    {
                        // Rows are removed through the view so that the later DefaultView.ToTable
                        // only copies the surviving rows.
                        funcList.DefaultView.Delete(index);
                        index--;
                        continue;
                    }

                    // 无对应对象
                    if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(curRow["FOBJECTID"]))
                    {
                        funcList.DefaultView.Delete(index);
                        index--;
                        continue;
                    }

                    string formId = curRow["FOBJECTID"].ToString();

                    // 跳过身份认证多组织服务
                    if (ctx.IsMultiOrg && StringUtils.EqualsIgnoreCase(formId, "Org_StartMultiOrg"))
                    {
                        funcList.DefaultView.Delete(index);
                        index--;
                        continue;
                    }

                    // A row whose object id is not in the caller's set of permitted object types
                    // is removed before any per-item check. The lookup is exact, so ids must match
                    // the set's casing.
                    if (!allHasPermissionObjectTypes.Contains(formId))
                    {
                        funcList.DefaultView.Delete(index);
                        index--;
                        continue;
                    }

                    // 权限控制标记，1说明需要权限验证
                    int permissionControl = 1;
                    // A FPERMISSIONCONTROL of 0 keeps the row with no further check. If the value
                    // does not parse, TryParse leaves permissionControl at 0, and that 0 is what
                    // gets passed into the BusinessObject below.
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(curRow["FPERMISSIONCONTROL"]))
                    {
                        string strValue = curRow["FPERMISSIONCONTROL"].ToString();
                        if (int.TryParse(strValue, out permissionControl) && permissionControl == 0)
                        {
                            // 无权限控制，无需验证
                            continue;
                        }
                    }


                    // 验证收藏夹是否有权限查看打开
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(curRow["FPERMISSIONITEMID"]))
                    {
                        string permissionItemId = curRow["FPERMISSIONITEMID"].ToString();

                        // The permission object type defaults to the row's own object id.
                        // FAUTHPMOBJECTTYPEID, when filled, replaces it.
                        string authPmObjTypeId = formId;
                        if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(curRow["FAUTHPMOBJECTTYPEID"]))
                        {
                            authPmObjTypeId = curRow["FAUTHPMOBJECTTYPEID"].ToString();
                        }
                        // 遍历权限对象类型，如果有任意一个有权限，则通过收藏夹的打开界面权限校验
                        bool pass = false;
                        // Several object types can be given, separated by ';'. For example, "A;B"
                        // first asks about A and asks about B only if A fails. The row is kept if
                        // any one of them passes.
                        string[] authPmObjTypeIdList = authPmObjTypeId.Split(';');
                        foreach (string currPmObjTypeId in authPmObjTypeIdList)
                        {
                            // Each type is checked with the same permission item and
                            // permission-control flag. The permission service is resolved again on
                            // every pass.
                            BusinessObject businessInfo = new BusinessObject() { Id = currPmObjTypeId, PermissionControl = permissionControl };

                            PermissionAuthResult result = ServiceFactory.GetService<IPermissionService>(ctx)
                              .FuncPermissionAuth(ctx, businessInfo, permissionItemId);
                            if (result.Passed)
                            {
                                pass = true;
                            }
                            if (pass)
                            {
                                break;
                            }
                        }

                        // The row is removed if none of the listed types passed.
                        if (!pass)
                        {
                            funcList.DefaultView.Delete(index);
                            index--;
                            continue;
                        }

                    }
                }
                // The rows deleted through the view are left out of the new table, so the caller
                // receives a table with only the rows that were kept.
                funcList = funcList.DefaultView.ToTable();

            }
            return funcList;
        }

        /// <summary>
        /// 获取当前用户userId的常用功能
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public DataTable GetCurrentUserOftenFuncList(Context ctx)
        {
            //查询用户的桌面收藏夹
            string sql = string.Format(
                @"select a.FID, a.FSEQ, a.FTHUMB,a.FCARDID,case when b.Fname is null then b2.Fname else b.Fname end Fname, c.FTYPE, d.FMODELTYPEID, c.FDetailFuncId, c.fobjectid,c.FAuthPMObjectTypeId, c.fpermissionitemid, 
                                            a.FSUBFUNCID,p.FPERMISSIONCONTROL,a.FFUNCTIONGROUP,cl.FNAME AS FDetailFunName,ag.FNAME AS FuncGroupName,a.FGROUPSEQ,afg.FSEQ AS FGROUPFUCSEQ
                                            from {2} a 
                                            left join {3} b on a.FID=b.FID and b.flocaleid={0} 
                                            left join {3} b2 on a.FID = b2.FID  and b2.FLOCALEID =2052
                                            left join {4} c on a.FSUBFUNCID = c.FDETAILFUNCID
                                            left join {6} cl ON a.FSUBFUNCID = cl.FDETAILFUNCID and cl.flocaleid={0} 
                                            left join {5} d on d.FID = c.FOBJECTID 
                                            left join {8} afg on a.FFUNCTIONGROUP = afg.FID
                                            left join {7} ag on a.FFUNCTIONGROUP = ag.FID and ag.flocaleid={0}  
                                            left join T_SEC_ObjectTypePermission p on p.FOBJECTTYPEID=d.FID 
                                            where a.fcreatorid={1} and c.FOBJECTID is not null and (b.fname is not null or b2.fname is not null) and {9} order by a.fseq",
                                                            new object[] { ctx.UserLocale.LCID, ctx.UserId, "T_BAS_FUNCTION", "T_BAS_FUNCTION_L", "T_META_CONSOLEDETAIL",
                                                                                            "T_META_OBJECTTYPE", "T_META_CONSOLEDETAIL_L", "T_BAS_FUNCTIONGROUP_L", "T_BAS_FUNCTIONGROUP", ctx.ClientType == ClientType.HTML ? "c.fhtmlstatus ='1'" : "c.fstatus ='1'" });

            // The first query reads the user's favourites. Each must link to an enabled console
            // detail: fhtmlstatus for HTML clients, fstatus otherwise. Each must also have a name
            // in the user's locale or in the fixed locale 2052, and the user-locale name is used
            // when both exist. Group name, group order and the object type's permission-control
            // flag come from left joins, so they may be null.
            DataSet ds = DBUtils.ExecuteDataSet(ctx, sql);
            DataTable curUserFuncTable = ds.Tables[0];


            //查询分析方案：
            sql = string.Format(
                                                                       @"select a.FID, a.FSEQ, a.FTHUMB,a.FCARDID, b.Fname, '0' FTYPE, 100 FMODELTYPEID, a.FSUBFUNCID AS FDetailFuncId, 'LightAnalysisMenu' AS fobjectid,'' AS FAuthPMObjectTypeId, '' AS fpermissionitemid, 
a.FSUBFUNCID,0 AS FPERMISSIONCONTROL,a.FFUNCTIONGROUP,b.Fname AS FDetailFunName,ag.FNAME AS FuncGroupName,a.FGROUPSEQ
from {0} a  
left join {1} b on a.FID=b.FID and b.flocaleid={2} 
left join {5} afg on a.FFUNCTIONGROUP = afg.FID
left join {4} ag on a.FFUNCTIONGROUP = ag.FID and ag.flocaleid={2}  
where a.fcreatorid={3} AND FSUBFUNCID LIKE 'QingAnalysis-%' order by a.fseq ",
                                                "T_BAS_FUNCTION", "T_BAS_FUNCTION_L", ctx.UserLocale.LCID, ctx.UserId,
                                                "T_BAS_FUNCTIONGROUP_L", "T_BAS_FUNCTIONGROUP");

            // The second query reads the user's light-analysis favourites (FSUBFUNCID starting
            // with "QingAnalysis-"). It fills the console-detail columns with constants: object id
            // LightAnalysisMenu, model type 100 and permission control 0.
            DataTable curAnalysisTable = DBUtils.ExecuteDataSet(ctx, sql).Tables[0];

            // If there is no favourites table, the analysis table is returned on its own.
            if (curUserFuncTable == null)
            {
                return curAnalysisTable;
            }

            if (curAnalysisTable != null)
            {
                foreach (DataRow dr in curAnalysisTable.Rows)
                {
                    // Rows are copied by position through ItemArray, so both queries must keep the
                    // same column order. The analysis query has 17 columns against the first
                    // query's 18, so the trailing FGROUPFUCSEQ column gets no value from an
                    // analysis row.
                    curUserFuncTable.Rows.Add(dr.ItemArray);
                }
            }

            return curUserFuncTable;
        }

        /// <summary>
        /// 获取当前用户userId、指定子系统下的常用功能
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="subsystemId"></param>
        /// <returns></returns>
        public DataTable GetCurrentUserOftenFuncListForStdConsole(Context ctx, string subsystemId)
        {
            //查询用户的桌面收藏夹
            string sql = string.Format(
                    @"select a.FID, a.FSEQ, a.FTHUMB,a.FCARDID, b.Fname, c.FTYPE, d.FMODELTYPEID, c.FDetailFuncId, c.fobjectid,c.FAuthPMObjectTypeId, c.fpermissionitemid, a.FSUBFUNCID,p.FPERMISSIONCONTROL
                                            from {2} a 
                                            left join {3} b on a.FID=b.FID and b.flocaleid={0} 
                                            left join {4} c on a.FSUBFUNCID = c.FDETAILFUNCID
                                            left join {5} d on d.FID = c.FOBJECTID 
                                            left join T_SEC_ObjectTypePermission p on p.FOBJECTTYPEID=d.FID
                                            left join {6} s on s.FSUBFUNCID=c.FSUBFUNCID 
                                            where a.fcreatorid={1} and c.FOBJECTID is not null and s.FSUBSYSTEMID='{7}' and {8} order by a.fseq",
                                                            new object[] { ctx.UserLocale.LCID, ctx.UserId, "T_BAS_FUNCTION", "T_BAS_FUNCTION_L", "T_META_CONSOLEDETAIL",
                                                                                            "T_META_OBJECTTYPE", "T_META_CONSOLESUBFUNC", EscapeSqlValue(subsystemId), ctx.ClientType == ClientType.HTML ? "c.fhtmlstatus ='1'" : "c.fstatus ='1'" });

            // Same favourites query as GetCurrentUserOftenFuncList, reduced to 13 columns with no
            // grouping fields. It keeps only functions whose sub-function is linked to subsystemId
            // in T_META_CONSOLESUBFUNC. The id is quote-escaped before it goes into the SQL
            // literal.
            DataSet ds = DBUtils.ExecuteDataSet(ctx, sql);
            DataTable curUserFuncTable = ds.Tables[0];


            //查询分析方案：
            sql = string.Format(
                @"select a.FID, a.FSEQ, a.FTHUMB,a.FCARDID, b.Fname, '0' FTYPE, 100 FMODELTYPEID, a.FSUBFUNCID AS FDetailFuncId, 'LightAnalysisMenu' AS fobjectid,'' AS FAuthPMObjectTypeId, '' AS fpermissionitemid, a.FSUBFUNCID,0 AS FPERMISSIONCONTROL 
from {0} a  left join {1} b on a.FID=b.FID and b.flocaleid={2} left join {4} c on c.FSUBFUNCID=a.FSUBFUNCID
left join {5} s on s.FSUBFUNCID=c.FSUBFUNCID 
where a.fcreatorid={3} AND a.FSUBFUNCID LIKE 'QingAnalysis-%' and s.FSUBSYSTEMID='{6}' order by a.fseq ",
                                                "T_BAS_FUNCTION", "T_BAS_FUNCTION_L", ctx.UserLocale.LCID, ctx.UserId,
                                                "T_META_CONSOLEDETAIL", "T_META_CONSOLESUBFUNC", EscapeSqlValue(subsystemId));

            // The analysis rows are also filtered by subsystem, through the console detail of the
            // same FSUBFUNCID. An analysis favourite with no such link is left out.
            DataTable curAnalysisTable = DBUtils.ExecuteDataSet(ctx, sql).Tables[0];

            if (curUserFuncTable == null)
            {
                return curAnalysisTable;
            }

            if (curAnalysisTable != null)
            {
                foreach (DataRow dr in curAnalysisTable.Rows)
                {
                    // Both queries return 13 columns in the same order, so the positional copy
                    // lines up column for column.
                    curUserFuncTable.Rows.Add(dr.ItemArray);
                }
            }

            return curUserFuncTable;
        }

        /// <summary>
        /// 启动初始化当前用户的常用功能列表
        /// </summary>
        /// <param name="ctx"></param>
        public void InitCurUserOftenListFromAppPlatForm(Context ctx)
        {
            //查询用户的桌面收藏夹搜藏的功能中分类集合
            string sql = "";

            // 查询平台访问设置中的重点功能中的全部功能
            sql = string.Format(
                                   @"SELECT A.FID, A.FSEQ, B.FNAME, B.FDETAILFUNCID, A.FSUBSYSID, c.FAuthPMObjectTypeId, c.FNUMBER, c.fpermissionitemid,''
                                AS FTHUMB FROM T_BOS_SUBSYSSUGGFUNS A 
                                LEFT join T_META_CONSOLEDETAIL_L B ON A.FDETAILFUNCID = B.FDETAILFUNCID and b.flocaleid={1} 
                                left join T_META_CONSOLEDETAIL   c on a.FDETAILFUNCID = c.FDETAILFUNCID
                                where (A.FUSERID=-1 OR A.FUSERID={0} ) and c.FDETAILFUNCID is not null order by a.fseq ", ctx.UserId, ctx.UserLocale.LCID);

            // Suggested functions come from rows for this user or rows with FUSERID -1, in FSEQ
            // order. Only rows that have a matching console detail are read.
            DynamicObjectCollection importantFuns = DBUtils.ExecuteDynamicObject(ctx, sql);

            // With no suggestions nothing is written, so the user's existing favourites stay as
            // they are.
            if (importantFuns.Count == 0)
                return;
            List<DynamicObject> returnFuns = new List<DynamicObject>();
            // 重点功能非空怎么操作
            for (int i = 0; i < importantFuns.Count; i++)
            {
                DynamicObject d = importantFuns[i];
                returnFuns.Add(d);
            }

            //查询用户的桌面收藏夹搜藏的功能中分类集合
            sql = string.Format(
                    @"select a.FID, a.FSEQ, a.FTHUMB,a.FCARDID, b.Fname, c.FTYPE, d.FMODELTYPEID, c.FDetailFuncId, c.fobjectid,c.FAuthPMObjectTypeId, c.fpermissionitemid, a.FSUBFUNCID
                                            from {2} a 
                                            left join {3} b on a.FID=b.FID and b.flocaleid={0} 
                                            left join {4} c on a.FSUBFUNCID = c.FDETAILFUNCID
                                            left join {5} d on d.FID = c.FOBJECTID 
                                            where a.fcreatorid={1} and c.FOBJECTID is not null order by a.fseq",
                                                                        new object[] { ctx.UserLocale.LCID, ctx.UserId, "T_BAS_FUNCTION", "T_BAS_FUNCTION_L", "T_META_CONSOLEDETAIL", "T_META_OBJECTTYPE" });


            // The user's current favourites are read only to find suggestions that are already
            // favourites.
            DynamicObjectCollection UserOftenFunsObj = DBUtils.ExecuteDynamicObject(ctx, sql);

            List<DynamicObject> UserOftenFuns = new List<DynamicObject>();

            // 判断该功能是否已经存在
            if (UserOftenFunsObj.Count > 0)
            {
                for (int i = 0; i < UserOftenFunsObj.Count; i++)
                {
                    DynamicObject d = UserOftenFunsObj[i];

                    UserOftenFuns.Add(d);
                }
            }

            // This removes every suggestion whose FDETAILFUNCID equals that of an existing
            // favourite. Both loops run backwards, so removal never skips an element, and
            // duplicated suggestions are all removed.
            for (int i = UserOftenFuns.Count - 1; i >= 0; i--)
            {
                for (int j = returnFuns.Count - 1; j >= 0; j--)
                {
                    if (returnFuns[j]["FDETAILFUNCID"].ToString() == UserOftenFuns[i]["FDETAILFUNCID"].ToString())
                    {
                        returnFuns.Remove(returnFuns[j]);
                    }
                }
            }

            // If every suggestion is already a favourite, nothing is saved.
            if (returnFuns.Count <= 0)
            {
                return;
            }


            List<DynamicObject> UserOftenFunsTarget = new List<DynamicObject>();

            int index = -1;

            // Each new favourite gets GetMinUnUsedSeq plus its position. Nothing is saved until
            // the end, so the base is the same for all of them. For example, with existing seqs
            // 1,2,3 the base is 4, and three suggestions get 4, 5 and 6.
            foreach (var device in returnFuns)
            {
                index++;
                UserOftenFunsTarget.Add(CreateSubOftenFuncDynamicObjectData(ctx, device, index));
            }

            // 查询分类详细表中的分类名称
            sql = string.Format(
                @"select b.FDETAILFUNCID as FSubFuncId_Id, b.FNUMBER,c.FLOCALEID,c.FNAME from {0} b "
                                    + "inner join {1} c on c.FDETAILFUNCID = b.FDETAILFUNCID "
                                    + "where b.FDETAILFUNCID in ('{2}') order by b.FDETAILFUNCID",
                                "T_META_CONSOLEDETAIL", "T_META_CONSOLEDETAIL_L", string.Join("','", UserOftenFunsTarget.Where(x => !StringUtils.IsEmpty((x["FSubFuncId_Id"] ?? "").ToString())).Select(x => x["FSubFuncId_Id"].ToString())));

            // One query fetches every localized name of the chosen console details. Empty ids are
            // left out of the IN list.
            DynamicObjectCollection meteFunsCollection = DBUtils.ExecuteDynamicObject(ctx, sql);

            int lcid = 0;
            foreach (var item in meteFunsCollection)
            {
                // The IN list was built from these same ids, so each returned row is expected to
                // find its target row.
                var tempRow = UserOftenFunsTarget.First(x => x["FSubFuncId_Id"].ToString() == item["FSubFuncId_Id"].ToString());

                if (int.TryParse((item["FLOCALEID"] ?? "").ToString(), out lcid))
                {
                    LocaleValue localeValue = tempRow["FName"] as LocaleValue;

                    // A locale is added to the target's FName only when it is not already present.
                    // The name already set for that locale on the target is kept.
                    if (localeValue.Count(x => x.Key == lcid) == 0)
                    {
                        localeValue.Add(new KeyValuePair<int, string>(lcid, (item["FName"] ?? "").ToString()));
                    }
                }
            }

            // All new favourites are saved in one call, and the result is not used.
            ISaveService saveSvc = ServiceHelper.GetService<ISaveService>();
            DynamicObject[] result = saveSvc.Save(ctx, UserOftenFunsTarget.ToArray());
        }

        /// <summary>
        /// 启动初始化当前用户的常用功能列表
        /// </summary>
        /// <param name="ctx"></param>
        public void InitCurUserOftenFuncListFromRole(Context ctx)
        {
            // The IN list starts with "0" and gets one ",id" per role, so it is never empty. For
            // example, roles 101 and 102 give "0,101,102", and a user with no roles queries only
            // role 0.
            IPermissionService permissionService = ServiceHelper.GetService<IPermissionService>();
            List<Role> roleList = permissionService.GetUserRole(ctx, true);

            StringBuilder roleStr = new StringBuilder("0");

            for (int i = 0; i < roleList.Count; i++)
            {
                Role item = roleList[i];

                roleStr.Append(string.Format(",{0}", item.Id));
            }

            // Reads the console details linked to the user's roles, with names in the user's
            // locale, ordered by role and then by FSEQ. That order lets GetimportantFunList take
            // each role's first functions.
            string sql = string.Format(
                    @" select b.FDETAILFUNCID as ID, b.FNUMBER, c.FNAME, a.FROLEID
                                            from {1} a 
                                            inner join {2} b on a.FDETAILFUNCID = b.FDETAILFUNCID 
                                            inner join {3} c on c.FDETAILFUNCID = b.FDETAILFUNCID AND c.FLOCALEID = {4}
                                            where a.FROLEID in ({0}) ORDER BY a.FROLEID, a.FSEQ ",
                                                                        roleStr.ToString(), "t_Meta_Roleconsoletailref", "T_META_CONSOLEDETAIL", "T_META_CONSOLEDETAIL_L", ctx.UserLocale.LCID);

            DynamicObjectCollection funcDetails = DBUtils.ExecuteDynamicObject(ctx, sql);

            if (funcDetails.Count == 0)
            {
                return;
            }

            // GetimportantFunList removes entries from funcDetails as it picks them. Afterwards
            // funcDetails is only used for its item type.
            List<DynamicObject> returnFuns = GetimportantFunList(roleList, funcDetails);

            //保存数据
            List<DynamicObject> UserOftenFuns = new List<DynamicObject>();

            int index = -1;

            // A placeholder with an empty number and name is saved first. It has no ID, so its
            // FSubFuncId_Id stays unset and it is left out of the name lookup below.
            DynamicObject fristDyData = new DynamicObject(funcDetails.DynamicCollectionItemPropertyType);
            fristDyData["FNumber"] = string.Empty;
            fristDyData["FName"] = string.Empty;

            // With index -1 the placeholder gets the base seq minus 1. For example, with base 4
            // the placeholder gets 3 and the picked functions get 4, 5 and 6.
            UserOftenFuns.Add(CreateOftenFuncDynamicObjectData(ctx, fristDyData, index));

            foreach (var device in returnFuns)
            {
                index++;
                UserOftenFuns.Add(CreateOftenFuncDynamicObjectData(ctx, device, index));

            }

            // 查询分类详细表中的分类名称
            sql = string.Format(
                @"select b.FDETAILFUNCID as FSubFuncId_Id, b.FNUMBER,c.FLOCALEID,c.FNAME from {0} b "
                                    + "inner join {1} c on c.FDETAILFUNCID = b.FDETAILFUNCID "
                                    + "where b.FDETAILFUNCID in ('{2}') order by b.FDETAILFUNCID",
                                "T_META_CONSOLEDETAIL", "T_META_CONSOLEDETAIL_L", string.Join("','", UserOftenFuns.Where(x => !StringUtils.IsEmpty((x["FSubFuncId_Id"] ?? "").ToString())).Select(x => x["FSubFuncId_Id"].ToString())));

            DynamicObjectCollection meteFunsCollection = DBUtils.ExecuteDynamicObject(ctx, sql);

            int lcid = 0;
            foreach (var item in meteFunsCollection)
            {
                // The "?? \"\"" guard covers the placeholder, whose FSubFuncId_Id has no value.
                var tempRow = UserOftenFuns.First(x => (x["FSubFuncId_Id"] ?? "").ToString() == item["FSubFuncId_Id"].ToString());

                if (int.TryParse((item["FLOCALEID"] ?? "").ToString(), out lcid))
                {
                    LocaleValue localeValue = tempRow["FName"] as LocaleValue;

                    if (localeValue.Count(x => x.Key == lcid) == 0)
                    {
                        localeValue.Add(new KeyValuePair<int, string>(lcid, (item["FName"] ?? "").ToString()));
                    }
                }


            }

            // Saves the placeholder and the picked functions together.
            ISaveService saveSvc = ServiceHelper.GetService<ISaveService>();
            DynamicObject[] result = saveSvc.Save(ctx, UserOftenFuns.ToArray());
            
        }
        /// <summary>
        /// Picks the functions to show in round-robin order across roles, and removes every item it
        /// examines from funcDetails.
        /// </summary>
        private List<DynamicObject> GetimportantFunList(List<Role> roles, DynamicObjectCollection funcDetails) {
            // 如果用户只有一个角色则显示三个重点功能，如果是多个角色则显示6个重点功能
            int count = roles.Count == 1 ? 3 : 6;

            #region 验证功能重复性

            // Each pass of the while loop walks the remaining list. It takes the first item, then
            // every later item whose role differs from the last one taken. Items with the same
            // role as the last taken item stay for a later pass.
            int index = 0;
            List<DynamicObject> returnFuni = new List<DynamicObject>();

            while (index < count && funcDetails.Count > 0)
            {
                DynamicObject cur = null;

                for (int i = 0; i < funcDetails.Count; i++)
                {
                    DynamicObject item = funcDetails[i];

                    // Trace with rows (R1,A),(R1,B),(R2,C),(R2,A) and two roles (limit 6). Pass 1
                    // takes A, skips (R1,B) and takes C, then skips (R2,A) because R2 was taken
                    // last. Pass 2 takes B, then removes (R2,A) as a repeat of A. The list is now
                    // empty, and the result is A, C, B.
                    if (cur == null || item["FROLEID"].ToString() != cur["FROLEID"].ToString())
                    {
                        funcDetails.Remove(item);

                        // The item was removed at position i, so i is decremented and the next
                        // item, which moved into that slot, is not skipped.
                        i--;
                        //验证明细是否重复
                        bool isRepeat = false;
                        foreach (DynamicObject tempRow in returnFuni)
                        {
                            if (item["ID"].ToString() == tempRow["ID"].ToString())
                            {
                                isRepeat = true;
                                break;
                            }
                        }
                        // A repeated function id is still removed, but it does not become cur and
                        // does not count towards the limit.
                        if (isRepeat)
                        {
                            continue;
                        }

                        cur = item;
                        returnFuni.Add(item);
                        index++;

                        // Stops as soon as the limit is reached or nothing is left. The while
                        // condition then ends the outer loop.
                        if (index >= count || funcDetails.Count == 0)
                        {
                            break;
                        }
                    }
                }
            }
            #endregion

            return returnFuni;
        }

        /// <summary>
        /// 创建常用功能动态对象
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="funcDetailObj"></param>
        /// <param name="curIndex"></param>
        /// <returns></returns>
        DynamicObject CreateOftenFuncDynamicObjectData(Context ctx, DynamicObject funcDetailObj, int curIndex)
        {
            // The BOS_FunctionNew metadata is loaded again for every object created.
            FormMetadata dynamicForm = GetOftenFuntionMetaData(ctx);

            DynamicObject obj = new DynamicObject(dynamicForm.BusinessInfo.GetDynamicObjectType());

            // Reads the ID column produced by the role query. CreateSubOftenFuncDynamicObjectData
            // reads FDETAILFUNCID instead.
            obj["FSubFuncId_Id"] = funcDetailObj["ID"];
            obj["FCreatorid_Id"] = ctx.UserId;

            // GetMinUnUsedSeq runs a query on every call. Across one batch it returns the same
            // base, because nothing is saved in between.
            obj["FSeq"] = GetMinUnUsedSeq(ctx) + curIndex;

            obj["FNumber"] = funcDetailObj["FNumber"];
            obj["FName"] = funcDetailObj["FName"];
            // FThumb is set to the literal string "null", not to a null value.
            obj["FThumb"] = "null";

            return obj;
        }

        /// <summary>
        /// 创建子级常用功能动态对象
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="funcDetailObj"></param>
        /// <param name="curIndex"></param>
        /// <returns></returns>
        DynamicObject CreateSubOftenFuncDynamicObjectData(Context ctx, DynamicObject funcDetailObj, int curIndex) {
            FormMetadata dynamicForm = GetOftenFuntionMetaData(ctx);

            DynamicObject obj = new DynamicObject(dynamicForm.BusinessInfo.GetDynamicObjectType());

            // Takes the id from FDETAILFUNCID, the column name in the suggested-function query.
            // Otherwise it builds the same object as CreateOftenFuncDynamicObjectData.
            obj["FSubFuncId_Id"] = funcDetailObj["FDETAILFUNCID"];
            obj["FCreatorid_Id"] = ctx.UserId;

            obj["FSeq"] = GetMinUnUsedSeq(ctx) + curIndex;

            obj["FNumber"] = funcDetailObj["FNumber"];
            obj["FName"] = funcDetailObj["FName"];
            obj["FThumb"] = "null";

            return obj;
        }

        /// <summary>
        /// 获取常用功能动态实体
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        FormMetadata GetOftenFuntionMetaData(Context ctx)
        {

            IMetaDataService metaService = ServiceHelper.GetService<IMetaDataService>();
            // Both object builders depend on the "BOS_FunctionNew" form to get their dynamic
            // object type.
            FormMetadata dynamicForm = (FormMetadata)metaService.Load(ctx, "BOS_FunctionNew", true);
            return dynamicForm;
        }

        /// <summary>
        /// 删除当前用户的常用功能列表
        /// </summary>
        /// <param name="ctx"></param>
        public void DeleteOftenFunc(Context ctx, object[] Ids)
        {
            string fids = "";
            // A null or empty id array does nothing.
            if (ObjectUtils.IsNullOrEmpty(Ids))
            {
                return;
            }
            if (Ids.Length > 0)
            {
                // Every id is quoted and escaped, so numeric and string ids both become SQL string
                // literals.
                fids = JoinSqlValues(Ids);

                // Rows are deleted from the main table and then from the localized-name table,
                // using the same FID list.
                string sql = string.Format("delete from {1} where fid in ({0})", fids, "T_BAS_FUNCTION");
                DBUtils.Execute(ctx, sql);
                sql = string.Format("delete from {1} where fid in ({0})", fids, "T_BAS_FUNCTION_L");
                DBUtils.Execute(ctx, sql);
            }
        }

        /// <summary>
        /// 删除当前用户的常用功能列表的分组
        /// </summary>
        /// <param name="ctx"></param>
        public void DeleteOftenFuncGroup(Context ctx, object[] Ids)
        {
            string fids = "";
            if (ObjectUtils.IsNullOrEmpty(Ids))
            {
                return;
            }
            if (Ids.Length > 0)
            {
                fids = JoinSqlValues(Ids);
                // Setting FFUNCTIONGROUP to 0 takes the favourites out of their group but keeps
                // them.
                string sql = string.Format("update {0} set FFUNCTIONGROUP=0 where fid in ({1})", "T_BAS_FUNCTION", fids);
                DBUtils.Execute(ctx, sql);
            }
        }

        public void DeleteOftenFuncGroupByDetailFucId(Context ctx, string detailfunids)
        {
            if (!string.IsNullOrWhiteSpace(detailfunids))
            {
                // detailfunids is expected to hold several ids joined by "','" (for example
                // "a','b"), because the SQL wraps it in ('...'). Only the current user's rows are
                // changed.
                string sql = string.Format("update {0} set FFUNCTIONGROUP=0 where FSUBFUNCID in ('{1}') and FCREATORID={2}", "T_BAS_FUNCTION", EscapeSqlList(detailfunids), ctx.UserId);
                DBUtils.Execute(ctx, sql);
            }

        }

        public void DeleteCurUserOftenByDetailFucId(Context ctx, string detailfunids)
        {
            // The FIDs are looked up first, limited to this user's rows, so that DeleteOftenFunc
            // clears the main table and the localized-name table together.
            string sql = string.Format("select fid from {1} where FSUBFUNCID in ('{0}') and FCREATORID={2}", EscapeSqlList(detailfunids), "T_BAS_FUNCTION", ctx.UserId);

            string[] fIds = DBUtils.ExecuteDynamicObject(ctx, sql).Select(x => Convert.ToString(x["FID"])).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();

            if (fIds.Length > 0)
            {
                DeleteOftenFunc(ctx, fIds);
            }
        }

        /// <summary>
        /// 获取当前用户未使用过最小排序
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public int GetMinUnUsedSeq(Context ctx)
        {
            //查询当前用户的常用功能中未使用过的最小排序
            StringBuilder sbSql = new StringBuilder();
            // If the user has no row with FSEQ 1, the result is 1. Otherwise it is the smallest
            // seq whose next number is free, plus one. For example, seqs 1,2,3,5 give 3+1 = 4.
            sbSql.AppendFormat(@"select 
                case when not exists(select * from {0} where FSEQ=1 and FCreatorid={1}) then 1
                else (select MIN(FSEQ) from {0} a  
                where not exists(select * from {0} b where b.FSEQ=a.FSEQ+1 and a.FCreatorid=b.FCreatorid) and a.FCreatorid={1})+1 
                end", "T_BAS_FUNCTION", ctx.UserId);

            int seq = DBUtils.ExecuteScalar<int>(ctx, sbSql.ToString(), 1);//为了适应全局上下文


            return seq;
        }

        /// <summary>
        /// 获取当前用户未使用过最大排序
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public int GetMaxUnUsedSeq(Context ctx)
        {
            //查询当前用户的常用功能中未使用过的最大排序
            StringBuilder sbSql = new StringBuilder();
            // The largest seq always has a free next number, so for a user with rows this returns
            // MAX(FSEQ)+1, and 1 for a user with none. For example, seqs 1,2,3,5 give 6.
            sbSql.AppendFormat(@"select 
                case when not exists(select * from {0} where FCreatorid={1}) then 1
                else (select MAX(FSEQ) from {0} a  
                where not exists(select * from {0} b where b.FSEQ=a.FSEQ+1 and a.FCreatorid=b.FCreatorid) and a.FCreatorid={1})+1 
                end", "T_BAS_FUNCTION", ctx.UserId);

            int seq = DBUtils.ExecuteScalar<int>(ctx, sbSql.ToString(), 1);//为了适应全局上下文


            return seq;
        }

        /// <summary>
        /// 创建一个新的功能数据
        /// </summary>
        /// <param name="detailFuncId"></param>
        /// <param name="seq"></param>
        /// <returns></returns>
        public OftenFuncDetail NewOftenFunc(Context ctx, string detailFuncId, int seq = 0)
        {
            // A null or empty id returns null without touching the database.
            if (ObjectUtils.IsNullOrEmpty(detailFuncId))
            {
                return null;
            }

            MetaDataService metaService = new MetaDataService();
            // The new favourite uses the BOS_OftenFuncSetting form, not the BOS_FunctionNew form
            // used by the Init methods.
            FormMetadata dynamicForm = (FormMetadata)metaService.Load(ctx, "BOS_OftenFuncSetting", true);


            // Reads one console detail with its name in the user's locale. If no row matches, the
            // method returns null.
            string sql = string.Format(
                    @"select a.*,b.fname from {2} a 
            left join {3} b on a.fdetailfuncid=b.fdetailfuncid and b.flocaleid={0} where a.fdetailfuncid='{1}'", new object[] { ctx.UserLocale.LCID, EscapeSqlValue(detailFuncId), "T_META_CONSOLEDETAIL", "T_META_CONSOLEDETAIL_L" });

            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                if (reader != null && reader.Read())
                {
                    DynamicObject obj = new DynamicObject(dynamicForm.BusinessInfo.GetDynamicObjectType());

                    // Values are set through an OftenFuncDetail built on obj, and obj is the
                    // object that gets saved. Seq is taken as given, not computed from the
                    // existing seqs.
                    OftenFuncDetail detail = new OftenFuncDetail(obj);
                    detail.Number = DBReaderUtils.GetString(reader, "fnumber");
                    detail.ThumbnailName = DBReaderUtils.GetString(reader, "fthumb");
                    detail.Seq = seq;
                    detail.Name = new LocaleValue(DBReaderUtils.GetString(reader, "fname"), ctx.UserLocale.LCID);
                    detail.CreatorId = Convert.ToInt32(ctx.UserId);
                    detail.DetailFunc = DBReaderUtils.GetString(reader, "fdetailfuncid");
                    //当缩略名为空时，根据类型选中默认的缩略名
                    string type = DBReaderUtils.GetString(reader, "ftype");
                    // An empty thumbnail is filled from an assistant-data entry in the user's
                    // locale. One fixed entry is used for forms, another for type "1". If that
                    // lookup returns nothing, the thumbnail is set to "".
                    if (ObjectUtils.IsNullOrEmpty(detail.ThumbnailName))
                    {
                        //默认表单
                        string entryId = "c656e9a2f2c94b47a43d1a82685ec1b4";
                        //默认查询
                        if (type == "1")
                        {
                            entryId = "7004c0aa36a345198acfd293502e2134";
                        }
                        sql = string.Format("select fdatavalue from {2} where fentryid='{0}' and flocaleid={1}", entryId, ctx.UserLocale.LCID, "T_BAS_ASSISTANTDATAENTRY_L");
                        detail.ThumbnailName = DBUtils.ExecuteScalar<string>(ctx, sql, "");
                    }

                    //保存数据
                    SaveService saveSvc = new SaveService();
                    // The save runs inside the using block, while the reader is still open. The
                    // saved object comes back wrapped in a new OftenFuncDetail.
                    DynamicObject[] result = saveSvc.Save(ctx, new DynamicObject[] { obj });
                    if (result != null && result.Length > 0)
                    {
                        return new OftenFuncDetail(result[0]);
                    }
                }

            }

            return null;

        }
        /// <summary>
        /// 获取当前云苍穹列表
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public DataTable GetCurrentCloudAppList(Context ctx, string CloudAppType)
        {
            //查询用户的桌面收藏夹
            string sql = string.Format(
                @"select a.FID, a.FSEQ, b.Fname, a.FAPPPATH
                                            from {2} a
                                            join {3} b on a.FID = b.FID and b.flocaleid={0}
                                            where a.fcreatorid={1} and a.FCLOUDTYPE = '{4}' order by a.fseq",
                                                new object[] { ctx.UserLocale.LCID, ctx.UserId, "T_BAS_CloudAppItem", "T_BAS_CloudAppItem_L", EscapeSqlValue(CloudAppType) });

            // The inner join drops cloud items that have no name in the user's locale. The cloud
            // type is quote-escaped before it goes into the SQL literal.
            DataSet curUserFuncTableDS = DBUtils.ExecuteDataSet(ctx, sql);
            return curUserFuncTableDS.Tables[0];
        }
        /// <summary>
        /// 获取当前用户未使用过最小排序已经打开类型
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public int GetMinUnUsedSeqForCloud(Context ctx, string CloudAppType)
        {
            //查询当前用户的常用功能中未使用过的最小排序
            StringBuilder sbSql = new StringBuilder();
            // Same gap rule as GetMinUnUsedSeq, with both the exists test and the gap search
            // limited to this cloud type. For example, seqs 1,2,4 of one type give 3, whatever the
            // other types hold.
            sbSql.AppendFormat(@"select 
                case when not exists(select * from {0} where FSEQ=1 and FCreatorid={1} and FCLOUDTYPE = '{2}') then 1
                else (select MIN(FSEQ) from {0} a  
                where not exists(select * from {0} b where b.FSEQ=a.FSEQ+1 and a.FCreatorid=b.FCreatorid and b.FCLOUDTYPE=a.FCLOUDTYPE) and a.FCreatorid={1} and a.FCLOUDTYPE = '{2}')+1
                end", "T_BAS_CloudAppItem", ctx.UserId, EscapeSqlValue(CloudAppType));

            int seq = DBUtils.ExecuteScalar<int>(ctx, sbSql.ToString(), 1);//为了适应全局上下文


            return seq;
        }
        /// <summary>
        /// 删除当前用户的打开历史
        /// </summary>
        /// <param name="ctx"></param>
        public void DeleteCloudApp(Context ctx, object[] Ids)
        {
            string fids = "";
            // Same pattern as DeleteOftenFunc: nothing happens on null or empty input, otherwise
            // rows are deleted from the main table and then from its localized-name table.
            if (ObjectUtils.IsNullOrEmpty(Ids))
            {
                return;
            }
            if (Ids.Length > 0)
            {
                fids = JoinSqlValues(Ids);

                string sql = string.Format("delete from {1} where fid in ({0})", fids, "T_BAS_CloudAppItem");
                DBUtils.Execute(ctx, sql);
                sql = string.Format("delete from {1} where fid in ({0})", fids, "T_BAS_CloudAppItem_L");
                DBUtils.Execute(ctx, sql);
            }
        }
        /// <summary>
        /// 编辑名称以及地址
        /// </summary>
        /// <param name="ctx"></param>
        public void EditCloudApp(Context ctx, string Name, string Path, string id)
        {

            // The path update changes the main row with that fid.
            string sql = string.Format("update {1} set FAPPPATH ='{2}'  where fid = '{0}'", EscapeSqlValue(id), "T_BAS_CloudAppItem", EscapeSqlValue(Path));
            DBUtils.Execute(ctx, sql);

            // The name update has no locale condition, so it rewrites the name in every locale row
            // of that fid.
            sql = string.Format("update {1} set FNAME ='{2}'  where fid = '{0}'", EscapeSqlValue(id), "T_BAS_CloudAppItem_L", EscapeSqlValue(Name));
            DBUtils.Execute(ctx, sql);
        }

        /// <summary>
        /// 转义SQL字符串常量中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(string value)
        {
            // A null value stays null, which string.Format writes as an empty string.
            if (value == null)
            {
                return null;
            }
            // Each single quote is doubled, so O'Neil becomes O''Neil inside a quoted literal.
            return value.Replace("'", "''");
        }

        /// <summary>
        /// 转义以 ',' 连接的多个SQL字符串常量
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        private static string EscapeSqlList(string values)
        {
            if (values == null)
            {
                return null;
            }
            // Splits on the "','" separator, escapes each part and joins the parts again. For
            // example, "a','b'c" becomes "a','b''c".
            return string.Join("','", values.Split(new string[] { "','" }, StringSplitOptions.None).Select(x => EscapeSqlValue(x)));
        }

        /// <summary>
        /// 将多个值转为以逗号连接的SQL字符串常量
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        private static string JoinSqlValues(object[] values)
        {
            // Turns each value into a quoted, escaped literal and joins them with commas. For
            // example, [1, "x'y"] gives "'1','x''y'". A null value becomes ''.
            return string.Join(",", values.Select(x => "'" + EscapeSqlValue(Convert.ToString(x)) + "'"));
        }
    }
}

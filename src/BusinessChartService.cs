/*
 * Keeps each user's business-chart definitions in the chart tables and turns one definition into a
 * JSON series store for a chart control. Reading a user's charts drops those whose data-source
 * form the user may not view and renumbers FSEQ without gaps. Copying seeds a user with viewable
 * default and public charts, skipping names the user already has, and gives each copy its own
 * condition row. Chart data flows from GetBusinessChartData through GetFilterString,
 * CreateFilterParam and LoadDynamicObjectData, which wraps the list SQL in a GROUP BY, into a
 * CreateChartJSONObject overload that maps X values to display text and groups rows into series.
 * View permission comes from GetCanViewIdList for the administrator and GetCanViewIdListNew for
 * other users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.Permission;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.Objects;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.QueryElement;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Core.Metadata.StatusElement;
using Kingdee.BOS.Core.BusinessChart;
using System.Collections;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Core.CommonFilter;
using Kingdee.BOS.Core.Permission.Objects;
using Kingdee.BOS.App.Data;

namespace Kingdee.BOS.App.Core
{
    public partial class BusinessChartService : IBusinessChartService
    {
        #region 属性
        /// <summary>
        /// 图表中需要截取X轴文本段的个数，当图表数量大于或等于此值时，截取文本段显示
        /// </summary>
        protected const int maxNeedCutStrCount = 6;
        /// <summary>
        /// Subsystem id that GetCanViewIdList adds to the administrator's list of subsystems, next
        /// to the system-setting and management-center ones.
        /// </summary>
        private const string WarnSubSystemId = "BW";
        #endregion

        #region 图表函数
        /// <summary>
        /// 如果当前用户没有初始化则返回空
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public DynamicObjectCollection GetCurrentUserBusinessChartList(Context ctx)
        {
            // Reads the user's own charts with the name in the user's locale. The LEFT JOIN keeps
            // a chart that has no name row in that locale, with a null FNAME. Rows whose data
            // source is the chart form itself are excluded; they are the empty placeholder that
            // CopyBusinessChartForUser saves for a new user. ORDER BY FSEQ makes the renumbering
            // below follow the stored order.
            string strSql = string.Format(@"SELECT C.FID, L.FNAME, C.FDATASOURCEOBJECT, C.FXFIELDKEY, C.FYFIELDKEY, C.FCHARTTYPE,C.FGATHERTYPE, C.FGATHERSTATUSFIELDKEY,C.FGATHERTIMEFIELDKEY,
                                            C.FSEQ, C.FTIMERANGEKEY, C.FTIMERANGESTART, C.FTIMERANGEEND, C.FDATARANGEKEY, C.FDATARANGEVALUE, C.FFILTERID,  C.FISDEFAULT, C.FMODIFYDATE,C.FENTITYSELECTVALUE
                                            FROM {2} C LEFT JOIN {3} L ON C.FID=L.FID AND L.FLOCALEID={0}  
                                            WHERE C.FCREATORID={1} AND C.FDATASOURCEOBJECT<>'BOS_BUSINESSCHART' ORDER BY C.FSEQ", ctx.UserLocale.LCID, ctx.UserId, "T_BAS_BUSINESSCHART", "T_BAS_BUSINESSCHART_L");

            DynamicObjectCollection coll = DBUtils.ExecuteDynamicObject(ctx, strSql);
            Dictionary<string, int> reSetFSEQs = new Dictionary<string, int>();
            List<string> needRemoveList = new List<string>();
            // With no rows, the permission lookup is skipped and UpdateFSEQS gets an empty
            // dictionary, so it issues no SQL.
            if (coll.Count > 0)
            {
                //数据库获取结果中，如果是管理员，则显示所有的数据
                List<string> canViewIdList = null;
                // The administrator's list comes from authorised object types in a fixed set of
                // subsystems. For other users it is worked out from the data-source forms of these
                // rows.
                if (ctx.UserId == FormConst.AdministratorID)
                {
                    canViewIdList = GetCanViewIdList(ctx);
                }
                else
                {
                    canViewIdList = GetCanViewIdListNew(ctx, coll);
                }
                // index counts only the charts that stay, so hidden charts leave no gap. Example:
                // stored FSEQ 1, 2, 5 with the second chart's form not viewable gives 1 kept and 5
                // rewritten to 2, recorded in reSetFSEQs.
                int index = 0;
                for (int i = 0; i < coll.Count; i++)
                {
                    string formId = coll[i]["FDATASOURCEOBJECT"].ToString();
                    if (canViewIdList.Contains(formId, StringComparer.OrdinalIgnoreCase))
                    {
                        index++;
                        // Only sequences that actually change are recorded, so UpdateFSEQS writes
                        // only those rows.
                        if (coll[i]["FSEQ"].ToString() != index.ToString())
                        {
                            coll[i]["FSEQ"] = index;
                            reSetFSEQs.Add(coll[i]["FID"].ToString(), index);
                        }
                    }
                    else
                    {
                        needRemoveList.Add(coll[i]["FID"].ToString());
                        // Removing at i shifts the next row into position i; the i-- that follows
                        // makes the loop look at that row instead of skipping it.
                        coll.RemoveAt(i);
                        i--;
                    }
                }
            }
            //同步修改图表的顺序
            UpdateFSEQS(ctx, reSetFSEQs);
            // The returned collection holds only viewable charts, with FSEQ already matching what
            // UpdateFSEQS wrote.
            return coll;
        }

        /// <summary>
        /// Builds the form ids a non-administrator may view for the given chart rows. Forms that
        /// IsJoinFuncPermission marks as needing joint function permission are kept only if
        /// GetAllowFuncList allows them. All other forms are added with no check. The list may
        /// repeat an id when several charts share a form; callers only test membership with
        /// Contains.
        /// </summary>
        private List<string> GetCanViewIdListNew(Context ctx, DynamicObjectCollection colls)
        {
            IPermissionService permissionService = ServiceHelper.GetService<IPermissionService>();
            //当前可以查看的列表
            List<ObjectPermissionAction> allowList = new List<ObjectPermissionAction>();
            //先判断这些功能是否有联合功能权限
            List<string> formIds = new List<string>();
            foreach (var item in colls)
            {
                formIds.Add(item["FDATASOURCEOBJECT"].ToString());
            }
            // joinFormIds is the subset of formIds that need the joint function check. A form
            // missing from it is treated as viewable by the loop at the end.
            HashSet<string> joinFormIds = permissionService.IsJoinFuncPermission(ctx, formIds);
            foreach (var id in joinFormIds)
            {
                ObjectPermissionAction permisionAction = new ObjectPermissionAction();
                permisionAction.Id = id;
                // Each request uses PermissionControl 1 and the same permission item id string
                // that GetCanViewIdList and the data-rule filters in this class pass.
                permisionAction.PermissionControl = 1;
                permisionAction.InvName = "6e44119a58cb4a8e86f6c385e14a17ad";
                allowList.Add(permisionAction);
            }
            // GetAllowFuncList returns the allowed entries; their Id values become the viewable
            // ids for the joint-permission forms.
            allowList = permissionService.GetAllowFuncList(ctx, allowList, -99L);
            List<string> canViewIdList = new List<string>();
            foreach (var item in allowList)
            {
                canViewIdList.Add(item.Id);
            }
            // Ids added here come straight from FDATASOURCEOBJECT with their original case, so
            // callers compare with StringComparer.OrdinalIgnoreCase.
            foreach (var formId in formIds)
            {
                if (!joinFormIds.Contains(formId))
                {
                    canViewIdList.Add(formId);
                }
            }
            return canViewIdList;
        }

        /// <summary>
        /// 根据权限判断用户可以查看的功能ID列表
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private List<string> GetCanViewIdList(Context ctx)
        {
            // Lists the object types the user is authorised for under the permission item id and
            // returns their ids lower-cased.
            IPermissionInnerService authorisedObjService = ServiceHelper.GetService<IPermissionInnerService>();
            List<BusinessObject> allObjects = authorisedObjService.GetAuthorisedObjectTypes(ctx, "6e44119a58cb4a8e86f6c385e14a17ad");
            // This branch is only reached for the administrator. The result is limited to the
            // listed system subsystems plus the warning subsystem, so administrator charts on
            // forms in other subsystems are dropped. Ids are lower-cased, so callers compare them
            // with FDATASOURCEOBJECT without regard to case.
            if (ctx.UserId == FormConst.AdministratorID)
            {
                //管理员显示全部的图表，包含隐藏功能的，以及系统设置和数据中心，云监控功能的图标
                return allObjects.Where(p => p.SubSystemId.EqualsIgnoreCase(FormConst.SubSystem_SysSetting)
                   || p.SubSystemId.EqualsIgnoreCase("SET")
                    || p.SubSystemId.EqualsIgnoreCase("6002")
                    || p.SubSystemId.EqualsIgnoreCase(FormConst.MC_DataCenter)
                    || p.SubSystemId.EqualsIgnoreCase(FormConst.MC_HighAvailability)
                    || p.SubSystemId.EqualsIgnoreCase(FormConst.MC_LicenseManagement)
                    || p.SubSystemId.EqualsIgnoreCase(FormConst.MC_MultilanguageCenter)
                    || p.SubSystemId.EqualsIgnoreCase(FormConst.MC_HealthCenter)
                    || p.SubSystemId.EqualsIgnoreCase(FormConst.MC_CloudShisld)
                    || p.SubSystemId.EqualsIgnoreCase(FormConst.MC_ClusterCenter)
                    || p.SubSystemId.EqualsIgnoreCase(WarnSubSystemId)).Select(x => x.Id.ToLowerInvariant()).ToList();
            }
            // Reached when the context user is not the administrator: every authorised object id
            // is returned, lower-cased.
            return allObjects.Select(x => x.Id.ToLowerInvariant()).ToList();
        }

        /// <summary>
        /// 根据图表ID批量删除
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="needRemoveList">需要删除的图表ID</param>
        private void Delete(Context ctx, List<string> needRemoveList)
        {
            // Deletes charts by id. A null or empty list issues no SQL. Otherwise each id yields
            // two DELETEs that share one SqlParam, one for the header row and one for all its
            // locale name rows. All of them run in one ExecuteBatch call.
            if (needRemoveList == null || needRemoveList.Count == 0)
            {
                return;
            }
            string format = "DELETE FROM {0} WHERE FID=@FID";
            List<SqlObject> objs = new List<SqlObject>();
            foreach (var item in needRemoveList)
            {
                SqlParam param = new SqlParam("@FID", System.Data.DbType.AnsiString, item);
                objs.Add(new SqlObject(String.Format(format, "T_BAS_BUSINESSCHART"), param));
                objs.Add(new SqlObject(String.Format(format, "T_BAS_BUSINESSCHART_L"), param));
            }
            DBUtils.ExecuteBatch(ctx, objs);
        }

        private void UpdateFSEQS(Context ctx, Dictionary<string, int> needChangFseq)
        {
            if (needChangFseq == null || needChangFseq.Count == 0)
            {
                return;
            }
            // The new sequence is an int formatted into the SQL text, while FID is bound through
            // @FID. Only the header table carries FSEQ, so the locale table is not touched.
            string format = "Update {0} set FSEQ={1} where FID=@FID";
            List<SqlObject> objs = new List<SqlObject>();
            SqlParam param = null;
            string strSql;
            foreach (var item in needChangFseq.Keys)
            {
                param = new SqlParam("@FID", System.Data.DbType.AnsiString, item);
                strSql = string.Format(format, "T_BAS_BUSINESSCHART", needChangFseq[item]);
                objs.Add(new SqlObject(strSql, param));
            }
            DBUtils.ExecuteBatch(ctx, objs);
        }


        /// <summary>
        /// 复制图表
        /// </summary>
        /// <param name="ctx">当前上下文</param>
        /// <returns></returns>
        public OperationResult CopyBusinessChartForUser(Context ctx, bool isCopyEnyway = false)
        {
            // bini is true when the user already owns any chart row, including the placeholder. A
            // user who already has charts gets no copy unless isCopyEnyway asks for a reset.
            bool bini = GetIsInitCurrentUserBusinessChart(ctx);
            OperationResult result = new OperationResult();
            //用户已经有了图表，并且不是重置图表
            if (bini && !isCopyEnyway)
            {
                result.IsSuccess = true;
                return result;
            }
            //系统中所有的默认图表以及公共图表
            string strSql = string.Format(@"SELECT C.FID,L.FLOCALEID, L.FNAME, C.FDATASOURCEOBJECT, C.FXFIELDKEY, C.FYFIELDKEY, C.FCHARTTYPE,C.FGATHERTYPE,C.FGATHERSTATUSFIELDKEY,C.FGATHERTIMEFIELDKEY, 
                                            C.FSEQ, C.FTIMERANGEKEY, C.FTIMERANGESTART, C.FTIMERANGEEND, C.FDATARANGEKEY, C.FDATARANGEVALUE, C.FFILTERID,  C.FISDEFAULT,C.FENTITYSELECTVALUE,C.FISPUBLIC
                                            FROM {0} C
                                            INNER JOIN {1} L ON C.FID=L.FID   
                                            WHERE {2} ORDER BY C.FSEQ", "T_BAS_BUSINESSCHART", "T_BAS_BUSINESSCHART_L", "C.FCREATORID  IS NULL OR C.FISPUBLIC='1'");
            // Template charts are system defaults (no creator) or any chart flagged public. The
            // INNER JOIN returns one row per chart per locale name; GetChartObjects later merges
            // these into one object per FID with a multi-locale name.
            DynamicObjectCollection canUseCharts = DBUtils.ExecuteDynamicObject(ctx, strSql);
            // With no template at all the call reports failure, even on a reset.
            if (canUseCharts.Count == 0)
            {
                result.IsSuccess = false;
                return result;
            }
            List<string> canViewIdList = null;
            // View permission is checked against the template rows' data-source forms, with the
            // same administrator split as GetCurrentUserBusinessChartList.
            if (ctx.UserId == FormConst.AdministratorID)
            {
                canViewIdList = GetCanViewIdList(ctx);
            }
            else
            {
                canViewIdList = GetCanViewIdListNew(ctx, canUseCharts);
            }
            //执行过程：
            //先获取系统设置的图表，能看的加入进来，不能看的不加入
            //再获取用户个人的图表，名称相同的系统图表不再复制
            List<DynamicObject> chartObjs = new List<DynamicObject>();
            // A first-time user also gets a chart whose data source is the chart form itself and
            // whose name is empty. It is saved with the user as creator, so later calls find the
            // user initialized, and GetCurrentUserBusinessChartList never lists it.
            if (!bini)
            {
                DynamicObject paras = new DynamicObject(canUseCharts.DynamicCollectionItemPropertyType);
                paras["FDATASOURCEOBJECT"] = "BOS_BUSINESSCHART";
                paras["FName"] = string.Empty;
                chartObjs.Add(CreateBusinessChartDynamicObject(ctx, paras));
            }
            int maxSeq = 0;
            // maxSeq becomes the highest numeric FSeq among the viewable templates, and each copy
            // is numbered above it. Example: FSeq 1, 2, 4 gives maxSeq 4, so three copies get 5, 6
            // and 7.
            List<DynamicObject> systemObjList = GetExisChartObjects(ctx, canUseCharts, canViewIdList, out maxSeq);
            strSql = string.Format(@"SELECT C.FID,L.FLOCALEID, L.FNAME, C.FDATASOURCEOBJECT, C.FXFIELDKEY, C.FYFIELDKEY, C.FCHARTTYPE,C.FGATHERTYPE,C.FGATHERSTATUSFIELDKEY,C.FGATHERTIMEFIELDKEY, 
                                            C.FSEQ, C.FTIMERANGEKEY, C.FTIMERANGESTART, C.FTIMERANGEEND, C.FDATARANGEKEY, C.FDATARANGEVALUE, C.FFILTERID,  C.FISDEFAULT,C.FENTITYSELECTVALUE,C.FISPUBLIC
                                            FROM {0} C
                                            INNER JOIN {1} L ON C.FID=L.FID   
                                            WHERE {2} ORDER BY C.FSEQ", "T_BAS_BUSINESSCHART", "T_BAS_BUSINESSCHART_L", string.Format("C.FCREATORID  = {0}", ctx.UserId));
            // Reloads the user's own charts in every locale so names can be compared locale by
            // locale with the templates.
            canUseCharts = DBUtils.ExecuteDynamicObject(ctx, strSql);
            List<DynamicObject> userObjList = GetChartObjects(ctx, canUseCharts);
            // A template whose name clashes in any locale is left in systemObjList and skipped. A
            // template with no clash is removed from the list and queued for saving. The i-- keeps
            // the index on the element that slid into its slot.
            for (int i = 0; i < systemObjList.Count; i++)
            {
                DynamicObject systemObj = systemObjList[i];
                //对比个人的和系统的有没有重名的
                bool isExist = CheckNameExists(userObjList, systemObj);
                if (!isExist)
                {
                    isExist = CheckNameExists(chartObjs, systemObj);
                }
                if (!isExist)
                {
                    systemObjList.Remove(systemObj);
                    OperateResult operateResult = new OperateResult(systemObj);
                    // FISPUBLIC is a bool by now, set in CreateBusinessChartDynamicObject, so its
                    // ToString is "True" or "False" and is compared case-insensitively with
                    // "true". Copies of public charts are reported as Warning and copies of
                    // default charts as Error, each with the chart's name as the message.
                    operateResult.MessageType = StringUtils.EqualsIgnoreCase(systemObj["FISPUBLIC"].ToString(), "true") ? MessageType.Warning : MessageType.Error;
                    operateResult.Message = systemObj["FName"].ToString();
                    result.OperateResult.Add(operateResult);
                    // The copy belongs to the user as a private chart, placed after the highest
                    // template sequence.
                    systemObj["FISPUBLIC"] = false;
                    systemObj["FSeq"] = ++maxSeq;
                    chartObjs.Add(systemObj);
                    i--;
                }
            }
            // chartObjs is empty only on a reset where no template survived the permission and
            // name checks; a first-time user always has at least the placeholder.
            if (chartObjs.Count > 0)
            {
                ISaveService service = ServiceHelper.GetService<ISaveService>();
                // All copies and the placeholder are saved in one Save call through the chart
                // form's save service.
                service.Save(ctx, chartObjs.ToArray());
                result.IsSuccess = true;
                return result;
            }
            result.IsSuccess = false;
            return result;
        }

        /// <summary>
        /// 获取系统的查看的图表并且判断 当前有没有该图表的权限
        /// </summary>
        /// <param name="ctx">上下文 </param>
        /// <param name="charts">图表查询结果 </param>
        /// <param name="canViewIdList">允许查看的功能ID列表</param>
        /// <param name="maxSeq"></param>
        /// <returns></returns>
        private List<DynamicObject> GetExisChartObjects(Context ctx, DynamicObjectCollection charts, List<string> canViewIdList, out int maxSeq)
        {
            // Converts template rows into chart objects and drops those whose data-source form is
            // not in canViewIdList, compared without case. It also reports through maxSeq the
            // highest FSeq that parses as an int among the kept charts. maxSeq stays 0 when
            // nothing is kept or no FSeq parses.
            maxSeq = 0;
            List<DynamicObject> existsObjects = GetChartObjects(ctx, charts, true);
            for (int i = 0; i < existsObjects.Count; i++)
            {
                //获取图表数据的FDATASOURCEOBJECT
                string fdatasourceid = existsObjects[i]["FDATASOURCEOBJECT_Id"].ToString();
                //如果不在允许查看的列表中，则删除
                if (!canViewIdList.Contains(fdatasourceid, StringComparer.OrdinalIgnoreCase))
                {
                    existsObjects.RemoveAt(i);
                    i--;
                }
                else
                {
                    int currSeq = 0;
                    // A null FSeq becomes "" and fails TryParse, so it never raises maxSeq.
                    if (int.TryParse((existsObjects[i]["FSeq"] ?? "").ToString(), out currSeq) && currSeq > maxSeq)
                    {
                        maxSeq = currSeq;
                    }
                }


            }

            return existsObjects;
        }

        /// <summary>
        /// Reports whether any object in exsitsObjects shares a (locale id, name text) pair with
        /// systemObj. The text comparison is exact and case-sensitive. Example: an existing name
        /// {2052:"A"} matches a template name {2052:"A", 1033:"B"}, but {1033:"A"} does not. Both
        /// FName values are read as LocaleValue.
        /// </summary>
        private bool CheckNameExists(List<DynamicObject> exsitsObjects, DynamicObject systemObj)
        {
            bool isFind = false;
            foreach (var exsitsObj in exsitsObjects)
            {
                LocaleValue locVal = exsitsObj["FName"] as LocaleValue;
                LocaleValue systemloc = systemObj["FName"] as LocaleValue;
                foreach (var item in locVal)
                {
                    foreach (var systemItem in systemloc)
                    {
                        if (item.Key == systemItem.Key && item.Value == systemItem.Value)
                        {
                            isFind = true;
                            break;
                        }
                    }
                    if (isFind)
                    {
                        break;
                    }

                }
            }
            return isFind;
        }


        /// <summary>
        /// 把查询结果转换成图表的DynamicObject对象，并合并多语言名称
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="charts">传入的结果</param>
        /// <param name="setFseq">是否需要修改序号</param>
        /// <returns></returns>
        private List<DynamicObject> GetChartObjects(Context ctx, DynamicObjectCollection charts, bool setFseq = false)
        {
            // Rows come one per chart per locale. The first row for an FID creates the chart
            // object and starts its LocaleValue name. Later rows with the same FID add their
            // locale's name only if that locale id is not there yet. Example: rows (X, 2052, "A")
            // and (X, 1033, "B") give one object named {2052:"A", 1033:"B"}. The list keeps the
            // order in which FIDs first appear, which is the query's FSEQ order.
            List<DynamicObject> list = new List<DynamicObject>();
            List<string> Ids = new List<string>();
            int lcid = 0;
            foreach (DynamicObject item in charts)
            {
                string FID = item["FID"].ToString();
                if (Ids.Contains(FID))
                {
                    //在存在的数据上，增加多语言特性
                    //同一个图表会出现很多多语言数据，需要合并在一起
                    DynamicObject DyItem = list[Ids.IndexOf(FID)];
                    // A row whose FLOCALEID does not parse as an int adds no name.
                    if (int.TryParse((item["FLOCALEID"] ?? "").ToString(), out lcid))
                    {
                        LocaleValue lvcur = DyItem["FName"] as LocaleValue;
                        if (lvcur.Count(x => x.Key == lcid) == 0)
                        {
                            lvcur.Add(new KeyValuePair<int, string>(lcid, (item["FName"] ?? "").ToString()));
                        }
                    }
                }
                else
                {
                    Ids.Add(FID);
                    DynamicObject DyItem = CreateBusinessChartDynamicObject(ctx, item);
                    //增加多语言
                    if (int.TryParse((item["FLOCALEID"] ?? "").ToString(), out lcid))
                    {
                        LocaleValue locoValue = new LocaleValue();
                        if (locoValue.Count(x => x.Key == lcid) == 0)
                        {
                            locoValue.Add(new KeyValuePair<int, string>(lcid, (item["FName"] ?? "").ToString()));
                        }
                        DyItem["FName"] = locoValue;
                    }
                    list.Add(DyItem);
                }
            }
            return list;
        }
        /// <summary>
        /// 判断当前用户是否已经初始化了图表
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private bool GetIsInitCurrentUserBusinessChart(Context ctx)
        {
            // Counts header rows created by the user. The LEFT JOIN is limited to one locale, so
            // it does not add rows for other locales. ExecuteScalar falls back to 0.
            string strsql = string.Format(@"SELECT COUNT(1) FROM {2} C LEFT JOIN {3} L ON C.FID=L.FID AND L.FLOCALEID={0}  
                                            WHERE C.FCREATORID={1}", ctx.UserLocale.LCID, ctx.UserId, "T_BAS_BUSINESSCHART", "T_BAS_BUSINESSCHART_L");
            return 0 < DBUtils.ExecuteScalar<int>(ctx, strsql, 0);
        }

        /// <summary>
        /// 记录插入到图表实体中去
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="businessChartDbObj"></param>
        /// <returns></returns>
        private DynamicObject CreateBusinessChartDynamicObject(Context ctx, DynamicObject businessChartDbObj)
        {
            // Builds a new object of the chart form's type from a raw query row, for the current
            // user as creator and now as creation time. The chart form metadata is loaded on every
            // call. The row must carry every column read here, since the indexer is used without
            // checks.
            FormMetadata businessChartMetadata = GetBusinessChartMetaData(ctx);
            DynamicObject businessChartObj = new DynamicObject(businessChartMetadata.BusinessInfo.GetDynamicObjectType());
            businessChartObj["FDATASOURCEOBJECT_Id"] = businessChartDbObj["FDATASOURCEOBJECT"];
            businessChartObj["FXFIELDKEY"] = businessChartDbObj["FXFIELDKEY"];
            businessChartObj["FYFIELDKEY"] = businessChartDbObj["FYFIELDKEY"];
            businessChartObj["FGATHERSTATUSFIELDKEY"] = businessChartDbObj["FGATHERSTATUSFIELDKEY"];
            businessChartObj["FGATHERTIMEFIELDKEY"] = businessChartDbObj["FGATHERTIMEFIELDKEY"];
            businessChartObj["FCHARTTYPE"] = businessChartDbObj["FCHARTTYPE"];
            businessChartObj["FGATHERTYPE"] = businessChartDbObj["FGATHERTYPE"];
            businessChartObj["FTIMERANGEKEY"] = businessChartDbObj["FTIMERANGEKEY"];
            // Empty, unparsable or DateTime.MinValue range bounds become null; GetFilterString
            // then adds no time condition for them.
            businessChartObj["FTIMERANGESTART"] = GetRealDateTime(businessChartDbObj["FTIMERANGESTART"]);
            businessChartObj["FTIMERANGEEND"] = GetRealDateTime(businessChartDbObj["FTIMERANGEEND"]);
            businessChartObj["FDATARANGEKEY"] = businessChartDbObj["FDATARANGEKEY"];
            businessChartObj["FDATARANGEVALUE"] = businessChartDbObj["FDATARANGEVALUE"];
            // The single stored data-range value fills both the single-value and the multi-value
            // properties.
            businessChartObj["FDATARANGEMulVALUE"] = businessChartDbObj["FDATARANGEVALUE"];
            businessChartObj["FENTITYSELECTVALUE"] = businessChartDbObj["FENTITYSELECTVALUE"];
            // Each copy points at a new condition row, so later edits to the user's condition
            // leave the template's condition untouched. An empty or missing source condition gives
            // null.
            businessChartObj["FFILTERID"] = CopyChartCondition(ctx, (businessChartDbObj["FFILTERID"] ?? "").ToString());
            // Copies are never marked as default. The value assigned is the char '0'.
            businessChartObj["FISDEFAULT"] = '0';
            // Only the text "1" counts as public; null, "0" or any other text gives false.
            businessChartObj["FISPUBLIC"] = (businessChartDbObj["FISPUBLIC"] ?? "").ToString() == "1" ? true : false;
            businessChartObj["FCreatorid_Id"] = ctx.UserId;
            businessChartObj["FCREATEDATE"] = DateTime.Now;
            businessChartObj["FName"] = businessChartDbObj["FName"];
            return businessChartObj;
        }

        /// <summary>
        /// Returns null for null, unparsable or DateTime.MinValue input. Otherwise it returns the
        /// original object, not the parsed DateTime, so the stored type is kept.
        /// </summary>
        private object GetRealDateTime(object value)
        {
            if (value == null)
            {
                return null;
            }
            DateTime time;
            if (DateTime.TryParse(value.ToString(), out time))
            {
                if (DateTime.MinValue == time)
                {
                    return null;
                }
                return value;
            }
            return null;
        }

        /// <summary>
        /// 复制系统默认图表的高级过滤条件 
        /// </summary>
        /// <param name="ctx">数据上下文</param>
        /// <param name="ffitlerid">条件ID</param>
        /// <returns></returns>
        private string CopyChartCondition(Context ctx, string ffitlerid)
        {
            // Copies a condition row under a new id and returns that id. An empty source id gives
            // null without any SQL.
            if (StringUtils.IsEmpty(ffitlerid))
            {
                return null;
            }
            // SequentialGuid's text with the hyphens removed, which is 32 hex characters.
            string newfilterId = SequentialGuid.NewGuid().ToString().Replace("-", "");
            // The INSERT has no column list, so it fills the table's columns in declared order
            // with the new id, FXML and FOBJECTTYPEID from the source row.
            string finsertFilter = string.Format(@"INSERT INTO  T_BAS_BUSINESSCHARTCONDITION
                        SELECT '{0}', FXML,FOBJECTTYPEID FROM T_BAS_BUSINESSCHARTCONDITION WHERE FID =@FID", newfilterId);
            List<SqlParam> paramList = new List<SqlParam> { new SqlParam("@FID", System.Data.DbType.AnsiString, ffitlerid) };
            // When no source row matched, no row is inserted and null is returned, so the chart is
            // saved without a condition.
            if (DBUtils.Execute(ctx, finsertFilter, paramList) > 0)
            {
                return newfilterId;
            }
            return null;
        }


        /// <summary>
        /// 把新增加的图表追加到用户图标的最前面，计算出来插入的具体位置
        /// </summary>
        /// <param name="ctx">当前数据上下文</param>
        /// <returns></returns>
        public int GetMinChartDisplayIndex(Context ctx)
        {
            // Returns 1 when the user has no chart at FSEQ 1. Otherwise it takes the smallest FSEQ
            // a that has no a+1, and returns a+1. Example: FSEQ 1, 2, 3, 5 gives 3 and 5 as
            // candidates, the minimum is 3, so the result is 4; for 1, 2, 3 it is also 4.
            // ExecuteScalar defaults to 1.
            StringBuilder sb_Sql = new StringBuilder();
            sb_Sql.AppendFormat(@"select 
                case when not exists(select * from {0} where FSEQ=1 and FCreatorid={1}) then 1
                else (select MIN(FSEQ) from {0} a  
                where not exists(select * from {0} b where b.FSEQ=a.FSEQ+1 and a.FCreatorid=b.FCreatorid) and a.FCreatorid={1})+1 
                end", "T_BAS_BUSINESSCHART", ctx.UserId);
            int curdisplayIndex = DBUtils.ExecuteScalar<int>(ctx, sb_Sql.ToString(), 1);
            return curdisplayIndex;
        }

        /// <summary>
        /// 获取元数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private FormMetadata GetBusinessChartMetaData(Context ctx)
        {
            IMetaDataService metaService = ServiceHelper.GetService<IMetaDataService>();
            // Loads the metadata of the chart form itself, used to type chart objects.
            FormMetadata businessChartMetadata = (FormMetadata)metaService.Load(ctx, "BOS_BUSINESSCHART", true);
            return businessChartMetadata;
        }

        /// <summary>
        /// 获取图表数据
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <param name="businessChartObj">图表实体数据</param>
        /// <param name="formMetadata">图表当前使用的元数据</param>
        /// <returns></returns>
        public JSONObject GetBusinessChartData(Context ctx, DynamicObject businessChartObj, FormMetadata formMetadata = null)
        {
            //当前图表式看板使用的SQL
            bool isDashboard = true;
            // With isDashboard true, LoadDynamicObjectData wraps the list SQL in a GROUP BY and
            // its rows go to the queryInfo overload of CreateChartJSONObject. When no metadata is
            // passed, the form named by the chart's FDATASOURCEOBJECT is loaded.
            if (formMetadata == null)
            {
                formMetadata = GetFormMetadata(ctx, businessChartObj["FDATASOURCEOBJECT"].ToString());
            }
            QueryInfo queryInfo = new QueryInfo(formMetadata.BusinessInfo);
            Kingdee.BOS.Core.BusinessChart.BusinessChart businessChart = new Kingdee.BOS.Core.BusinessChart.BusinessChart(businessChartObj, formMetadata, ctx);
            // needJoinRuleFilter is false here because LoadDynamicObjectData applies the data rule
            // itself, as a SQL-rule filter on the builder parameter.
            string filterString = GetFilterString(ctx, businessChartObj, false);
            SqlBuilderParameter sqlBuilderParameter = CreateFilterParam(businessChart, businessChartObj, filterString, queryInfo);
            DynamicObject[] chartData = LoadDynamicObjectData(ctx, queryInfo, sqlBuilderParameter, businessChart, isDashboard);
            if (isDashboard)
            {
                return CreateChartJSONObject(ctx, queryInfo, businessChart, chartData); //方式3
            }
            else
            {
                return CreateChartJSONObject(ctx, businessChart, formMetadata, businessChartObj, chartData);
            }
        }

        /// <summary>
        /// 获取图表数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="businessChartObj"></param>
        /// <param name="filterObject">跟随图表的当前打开列表的过滤条件</param>
        /// <returns></returns>
        public JSONObject GetBusinessChartData(Context ctx, DynamicObject businessChartObj, FilterObject filterObject, FormMetadata formMetadata = null)
        {
            // Same flow as the overload above. In GetFilterString only whether filterObject is
            // non-null matters: when it is, the stored condition's FilterSetting is turned into
            // SQL and ANDed in.
            bool isDashboard = true;
            if (formMetadata == null)
            {
                formMetadata = GetFormMetadata(ctx, businessChartObj["FDATASOURCEOBJECT"].ToString());
            }
            QueryInfo queryInfo = new QueryInfo(formMetadata.BusinessInfo);
            Kingdee.BOS.Core.BusinessChart.BusinessChart businessChart = new Kingdee.BOS.Core.BusinessChart.BusinessChart(businessChartObj, formMetadata, ctx);
            string filterString = GetFilterString(ctx, businessChartObj, false, filterObject);
            SqlBuilderParameter sqlBuilderParameter = CreateFilterParam(businessChart, businessChartObj, filterString, queryInfo);
            DynamicObject[] chartData = LoadDynamicObjectData(ctx, queryInfo, sqlBuilderParameter, businessChart, isDashboard);
            if (isDashboard)
            {
                return CreateChartJSONObject(ctx, queryInfo, businessChart, chartData); //方式3
            }
            else
            {
                return CreateChartJSONObject(ctx, businessChart, formMetadata, businessChartObj, chartData);
            }
        }
        /// <summary>
        /// 使用SQL创建图表实体类方式3
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="queryInfo"></param>
        /// <param name="businessChart"></param>
        /// <param name="chartData"></param>
        /// <returns></returns>
        private JSONObject CreateChartJSONObject(Context ctx, QueryInfo queryInfo, Kingdee.BOS.Core.BusinessChart.BusinessChart businessChart, DynamicObject[] chartData)
        {
            // chartData rows come from CreateGroupBySql, so each has the summed Y column, the X
            // grouping column and, when gathering, the month or status column, each named by its
            // field key.
            JSONObject chart = CreateChartFrame(businessChart);
            // For a base-data X field this is the id column key with "_Id" appended, so grouping
            // and lookups use ids and not objects.
            string xFiledRealKey = GetRealXFieldKey(queryInfo, businessChart);
            string yFieldKey = getFieldKey(businessChart.YField);
            // Maps base-data ids to display names, already made unique by numbering repeats. It is
            // empty for any other kind of X field.
            Dictionary<string, string> realnameList = GetXFieldDisplayDatas(ctx, queryInfo, businessChart, chartData);
            JSONArray store = new JSONArray();

            #region 柱状，堆叠柱状，饼图
            // GatherType "0" or Style "2" gives a single-dimension chart with one point per X
            // value. Style "2" also selects the pie no-data image in CreateChartFrame.
            if (businessChart.GatherType == "0" || businessChart.Style == "2")//合计处理方式
            {
                //先depatch到point点
                Dictionary<string, double> pointList = new Dictionary<string, double>();
                foreach (DynamicObject item in chartData)
                {
                    double yValue = 0;
                    // A null or unparsable Y counts as 0.
                    double.TryParse((item[yFieldKey] ?? "0").ToString(), out yValue);
                    // A null X becomes the localized text for "other".
                    string xvalue = (item[xFiledRealKey] ?? ResManager.LoadKDString("其他", "002002030022573", SubSystemType.BOS)).ToString();
                    if (realnameList.ContainsKey(xvalue))
                    {
                        xvalue = realnameList[xvalue];
                    }
                    else if (businessChart.XField is BillStatusField)//如果是单据状态，需要做多语言处理 
                    {
                        var items = (businessChart.XField as BillStatusField).StatusItems;
                        var statusItem = items.SingleOrDefault(x => x.StatusValue == xvalue);
                        if (statusItem == null)
                        {
                            xvalue = ResManager.LoadKDString("其他", "002002030022573", SubSystemType.BOS);
                        }
                        else
                        {
                            xvalue = statusItem.StatusName[ctx.LogLocale.LCID];
                        }
                    }
                    else if (businessChart.XField is ComboField)
                    {
                        string itemName = (businessChart.XField as ComboField).GetEnumItemName(xvalue);
                        if (!string.IsNullOrEmpty(itemName))
                        {
                            xvalue = itemName;
                        }
                        else
                        {
                            xvalue = ResManager.LoadKDString("其他", "002002030022573", SubSystemType.BOS);
                        }
                    }
                    // Dictionary.Add throws on a repeated key, so each X text must be unique here;
                    // GetXFieldDisplayDatas numbers repeated base-data names for that reason.
                    pointList.Add(xvalue, yValue);
                }
                // Style "3" puts every X value in its own one-point series; the cut flag is true
                // when there are more than six.
                if (businessChart.Style == "3")
                {
                    bool canCutXValue = pointList.Keys.Count > maxNeedCutStrCount;
                    foreach (string xValue in pointList.Keys)
                    {
                        Dictionary<string, double> tempDictionary = new Dictionary<string, double>() { { xValue, pointList[xValue] } };
                        AddSeries(store, xValue, tempDictionary, canCutXValue);
                    }
                }
                else
                {
                    // Other styles use one series named after the chart's FName text, holding
                    // every point.
                    AddSeries(store, (businessChart.BusinessChartObj["FName"] ?? "").ToString(), pointList);
                }
                chart["seriespointsstore"] = store;
                return chart;
            }
            #endregion

            #region 柱状折线图，区间折线图
            else//区间汇总处理方式
            {
                // Series are keyed by X text and their points run along the gather dimension: the
                // month column when gathering by month, else the status column.
                string gatherKeyField = businessChart.IsGatherByMonth ? getFieldKey(businessChart.GatherTimeField) : getFieldKey(businessChart.GatherStatusField);
                bool isJustOneYear = true;
                string firstYear = string.Empty;
                if (businessChart.IsGatherByMonth)
                {
                    //判断当前数据是否只有一年的
                    foreach (DynamicObject item in chartData)
                    {
                        // Month values come from CreateGroupBySql as year plus month/100 (for
                        // example 2023.05). Values longer than four characters give their first
                        // four characters as the year. A second distinct year, such as 2023.05
                        // then 2024.01, clears isJustOneYear so labels include the year.
                        string curData = item[gatherKeyField].ToString();
                        if (curData.Length > 4)
                        {
                            if (!StringUtils.IsEmpty(firstYear) && firstYear != curData.Substring(0, 4))
                            {
                                isJustOneYear = false;
                                break;
                            }
                            firstYear = curData.Substring(0, 4);
                        }
                    }
                }
                //构建成用于生成Series的Dictonary对象
                Dictionary<string, JSONObject> seriesCollection = new Dictionary<string, JSONObject>();
                //维护Seires属性名和字段显示值的映射
                Dictionary<string, string> realKeyAndRealValueMapping = new Dictionary<string, string>();
                foreach (DynamicObject item in chartData)
                {
                    // Unlike the branch above, when base-data names exist, an X id without a name
                    // becomes "other", and bill-status X values go through
                    // GetBillStatusFieldDisplayValue.
                    string xvalue = (item[xFiledRealKey] ?? ResManager.LoadKDString("其他", "002002030022573", SubSystemType.BOS)).ToString();
                    if (realnameList.ContainsKey(xvalue))
                    {
                        xvalue = realnameList[xvalue];
                    }
                    else if (realnameList.Count > 0)
                    {
                        xvalue = ResManager.LoadKDString("其他", "002002030022573", SubSystemType.BOS);
                    }

                    //如果为单据状态字段，则字段值需要转换成对应的显示值
                    else if (businessChart.XField is BillStatusField)
                    {
                        xvalue = GetBillStatusFieldDisplayValue(ctx, businessChart.XField as BillStatusField, businessChart, xvalue);
                    }

                    double yvalue = 0;
                    double.TryParse((item[yFieldKey] ?? "0").ToString(), out yvalue);
                    //维护X轴每个数据点的值
                    string xRealKey = (item[gatherKeyField]).ToString();
                    xRealKey = GetXDisplayValue(ctx, businessChart, isJustOneYear, xRealKey);

                    JSONObject seriesPointsStore = null;
                    if (seriesCollection.ContainsKey(xvalue))
                    {
                        seriesPointsStore = seriesCollection[xvalue];
                    }
                    else
                    {
                        seriesPointsStore = new JSONObject();
                        seriesCollection.Add(xvalue, seriesPointsStore);
                    }
                    seriesPointsStore[xRealKey] = yvalue;
                    if (businessChart.IsGatherByMonth)
                    {
                        // In month mode the raw gather value is stored beside the label under
                        // "xfactvalue_" plus the label, and the first raw value for each label is
                        // remembered. Both are used later to sort points and to fill missing
                        // months.
                        seriesPointsStore["xfactvalue_" + xRealKey] = item[gatherKeyField].ToString();
                        if (!realKeyAndRealValueMapping.ContainsKey(xRealKey))
                        {
                            realKeyAndRealValueMapping.Add(xRealKey, item[gatherKeyField].ToString());
                        }
                    }
                }

                // At most 50 series are emitted. Reaching the 51st sets warnMsg on the chart and
                // stops adding series.
                int maxSeriesNum = 50;
                int checkedSeriesNum = 0;
                // Labels ordered by their raw gather value text, which drives the gap filling
                // below.
                Dictionary<string, string> sortedRealKeyAndRealValueMapping = realKeyAndRealValueMapping.OrderBy(x => x.Value).ToDictionary(o => o.Key, o => o.Value);
                foreach (string seriesName in seriesCollection.Keys)
                {
                    if (checkedSeriesNum >= maxSeriesNum)
                    {
                        chart["warnMsg"] = ResManager.LoadKDString("超出图表最大显示负荷，详细数据请进入单据列表查看！", "002002030029035", SubSystemType.BOS);
                        break;
                    }
                    JSONObject seriesobj = new JSONObject();
                    seriesobj["name"] = seriesName.IsNullOrEmptyOrWhiteSpace() ? ResManager.LoadKDString("其他", "002002030022573", SubSystemType.BOS) : seriesName;
                    JSONArray pointvalues = new JSONArray();
                    List<string> currSeriseXIdKeys = new List<string>();
                    foreach (string currXod in seriesCollection[seriesName].Keys)
                    {
                        // Skips the "xfactvalue_" helper entries so they do not become points.
                        if (!currXod.StartsWith("xfactvalue"))
                        {

                            JSONObject pointobj = new JSONObject();
                            pointobj["xvalue"] = currXod;
                            pointobj["yvalue"] = seriesCollection[seriesName][currXod];
                            pointobj["xtext"] = currXod;
                            if (businessChart.IsGatherByMonth)
                            {
                                string factValue = seriesCollection[seriesName].GetValue("xfactvalue_" + currXod, "");
                                pointobj["xfactvalue"] = factValue;
                                currSeriseXIdKeys.Add(currXod);
                            }
                            pointvalues.Add(pointobj);
                        }
                    }
                    if (businessChart.IsGatherByMonth)
                    {
                        if (sortedRealKeyAndRealValueMapping.Count() > 0)
                        {
                            // maxValue is the greatest label of this series by string order; the
                            // series always has at least one label because it was created when its
                            // first point was stored.
                            var maxValue = currSeriseXIdKeys.Max();
                            foreach (string item in sortedRealKeyAndRealValueMapping.Keys)
                            {
                                // Gap filling stops at the first label after this series' largest
                                // one. Example: a series with labels "1","3" and overall labels
                                // "1","2","3","4" gets a zero point for "2", and the loop stops at
                                // "4".
                                if (string.Compare(item, maxValue) > 0)
                                {//只允许最大值
                                    break;
                                }
                                if (currSeriseXIdKeys.Count(x => x.Equals(item)) == 0)
                                {
                                    JSONObject pointobj = new JSONObject();
                                    pointobj["xvalue"] = item;
                                    pointobj["yvalue"] = 0;
                                    pointobj["xtext"] = item;
                                    pointobj["xfactvalue"] = realKeyAndRealValueMapping[item];
                                    pointvalues.Add(pointobj);
                                }
                            }
                        }
                        // Points, including the zero fillers, are ordered by their raw gather
                        // value, so months run in date order.
                        seriesobj["points"] = pointvalues.OrderBy(x => (x as JSONObject)["xfactvalue"]);
                    }
                    else
                    {
                        seriesobj["points"] = pointvalues;
                    }

                    store.Add(seriesobj);
                    checkedSeriesNum = checkedSeriesNum + 1;
                }
                chart["seriespointsstore"] = store;
                return chart;
            }
            #endregion
        }

        /// <summary>
        /// Turns a gather value into a point label: an empty value becomes "other", a status
        /// becomes its status name, a month goes through GetMonthString, and any other value is
        /// returned unchanged.
        /// </summary>
        private static string GetXDisplayValue(Context ctx, Kingdee.BOS.Core.BusinessChart.BusinessChart businessChart, bool isJustOneYear, string xvalue)
        {
            if (StringUtils.IsEmpty(xvalue))
            {
                xvalue = ResManager.LoadKDString("其他", "002002030022573", SubSystemType.BOS);
            }
            else
            {
                if (businessChart.IsGatherByStatus)
                {
                    xvalue = GetBillStatusFieldDisplayValue(ctx, businessChart.GatherStatusField, businessChart, xvalue);
                }
                else if (businessChart.IsGatherByMonth)
                {
                    xvalue = GetMonthString(xvalue, isJustOneYear);
                }
            }
            return xvalue;
        }

        /// <summary>
        /// Collects the distinct integer X values and their labels, then sorts both lists together
        /// by value with pairwise swaps. Values longer than five characters lose their first five,
        /// so "2010.03" becomes "03" and then 3. The first non-integer value clears listXValues and
        /// ends the scan.
        /// </summary>
        private static void SetAllXValues(Context ctx, Kingdee.BOS.Core.BusinessChart.BusinessChart businessChart, DynamicObject[] chartData, string xGatherFieldKey, List<int> listXValues, List<string> listXTextValues)
        {
            foreach (DynamicObject item in chartData)
            {
                string xString = item[xGatherFieldKey].ToString();
                //如果是按月统计（2010.01--2010.12）
                if (!StringUtils.IsEmpty(xString) && xString.Length > 5)
                {
                    xString = xString.Substring(5, xString.Length - 5);
                }
                int xInt = 0;
                //如果是数字类型，则选取所有日期类型x轴的值
                if (int.TryParse(xString, out xInt))
                {
                    if (!listXValues.Contains(xInt))
                    {
                        listXValues.Add(xInt);
                        listXTextValues.Add(GetXDisplayValue(ctx, businessChart, true, xString));
                    }
                }
                //发现一个非数值类型的X坐标字段值，则提前结束
                else
                {
                    listXValues.Clear();
                    break;
                }
            }
            for (int i = 0; i < listXValues.Count - 1; i++)
            {
                for (int j = i + 1; j < listXValues.Count; j++)
                {
                    if (listXValues[i] > listXValues[j])
                    {
                        //交换值
                        int tempX = listXValues[i];
                        string tmpTextItem = listXTextValues[i];
                        listXValues[i] = listXValues[j];
                        listXTextValues[i] = listXTextValues[j];
                        listXValues[j] = tempX;
                        listXTextValues[j] = tmpTextItem;
                    }
                }
            }
        }

        private static string GetBillStatusFieldDisplayValue(Context ctx, BillStatusField field, Kingdee.BOS.Core.BusinessChart.BusinessChart businessChart, string value)
        {
            // Matches the raw value to a status item and returns its name in the log locale; no
            // match gives "other".
            StatusItem item = field.StatusItems.SingleOrDefault(x => x.StatusValue == value);
            if (item == null)
            {
                value = ResManager.LoadKDString("其他", "002002030022573", SubSystemType.BOS);
            }
            else
            {
                value = item.StatusName[ctx.LogLocale.LCID];
            }
            return value;
        }

        /// <summary>
        /// In single-year mode a value longer than five characters loses its "yyyy." prefix, so
        /// "2023.05" becomes "05", and both "05" and "5" map to the same month resource. Anything
        /// outside 1 to 12 gives "other".
        /// </summary>
        private static string GetMonthString(string month, bool isJustOneYear)
        {
            if (isJustOneYear)
            {
                if (!StringUtils.IsEmpty(month) && month.Length > 5)
                {
                    month = month.Substring(5, month.Length - 5);
                }
                switch (month)
                {
                    case "01":
                    case "1":
                        return ResManager.LoadKDString("1月", "002002030023214", SubSystemType.BOS);
                    case "02":
                    case "2":
                        return ResManager.LoadKDString("2月", "002002030023215", SubSystemType.BOS);
                    case "03":
                    case "3":
                        return ResManager.LoadKDString("3月", "002002030023216", SubSystemType.BOS);
                    case "04":
                    case "4":
                        return ResManager.LoadKDString("4月", "002002030023217", SubSystemType.BOS);
                    case "05":
                    case "5":
                        return ResManager.LoadKDString("5月", "002002030023218", SubSystemType.BOS);
                    case "06":
                    case "6":
                        return ResManager.LoadKDString("6月", "002002030023219", SubSystemType.BOS);
                    case "07":
                    case "7":
                        return ResManager.LoadKDString("7月", "002002030023220", SubSystemType.BOS);
                    case "08":
                    case "8":
                        return ResManager.LoadKDString("8月", "002002030023221", SubSystemType.BOS);
                    case "09":
                    case "9":
                        return ResManager.LoadKDString("9月", "002002030023222", SubSystemType.BOS);
                    case "10":
                        return ResManager.LoadKDString("10月", "002002030023223", SubSystemType.BOS);
                    case "11":
                        return ResManager.LoadKDString("11月", "002002030023224", SubSystemType.BOS);
                    case "12":
                        return ResManager.LoadKDString("12月", "002002030023225", SubSystemType.BOS);
                    default:
                        return ResManager.LoadKDString("其他", "002002030022573", SubSystemType.BOS);
                }
            }
            else
            {
                if (!StringUtils.IsEmpty(month) && month.Length > 5)
                {
                    // In multi-year mode the value is split on '.', and the year and month parts
                    // fill the year-month resource; "2023.05" gives year "2023" and month "05".
                    // Values of five characters or fewer give "other".
                    string[] strs = month.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                    return string.Format(ResManager.LoadKDString("{0}年{1}月", "002002030023226", SubSystemType.BOS), strs[0], strs[1]);
                }
                else
                {
                    return ResManager.LoadKDString("其他", "002002030022573", SubSystemType.BOS);
                }
            }
        }

        /// <summary>
        /// 获取x坐标显示值
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="queryInfo"></param>
        /// <param name="businessChart"></param>
        /// <param name="chartData"></param>
        /// <returns></returns>
        private Dictionary<string, string> GetXFieldDisplayDatas(Context ctx, QueryInfo queryInfo, Kingdee.BOS.Core.BusinessChart.BusinessChart businessChart, DynamicObject[] chartData)
        {
            // Applies only when the X field is base data. It loads the referenced objects for
            // every non-empty X id in chartData and reads their display property, taking the
            // log-locale text for LocaleValue names. An empty name becomes "other". Names shared
            // by several ids get a count suffix so each id stays distinct. Any other kind of X
            // field, or no ids, gives an empty map.
            string xFiledRealKey = GetRealXFieldKey(queryInfo, businessChart);
            string xFormId = GetXFieldFormId(queryInfo, businessChart);
            if (!StringUtils.IsEmpty(xFormId))
            {
                BusinessInfo businessInfo = GetFormMetadata(ctx, xFormId).BusinessInfo;
                string srcDisplayFieldKey = businessInfo.GetField((businessChart.XField as BaseDataField).SrcDisplayFieldName).PropertyName;
                string[] ids = chartData.Where(x => !StringUtils.IsEmpty((x[xFiledRealKey] ?? "").ToString())).Select(x =>
                     (x[xFiledRealKey]).ToString()
                    ).ToArray();
                if (ids.Length > 0)//如果是来自于基础资料的字段，需要使用基础资料来作为X轴的显示文本
                {
                    ViewService viewService = new ViewService();
                    DynamicObject[] displayValues = viewService.Load(ctx, ids, businessInfo.GetDynamicObjectType());
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    //统计重复数据次数
                    Dictionary<string, int> repeatTimes = new Dictionary<string, int>();
                    foreach (DynamicObject item in displayValues)
                    {
                        object objValue = item[srcDisplayFieldKey];
                        string fId = (item["Id"]).ToString();
                        string displayValue = objValue is LocaleValue ? (objValue as LocaleValue)[ctx.LogLocale.LCID] : (objValue ?? "").ToString();
                        if (StringUtils.IsEmpty(displayValue))
                        {
                            displayValue = ResManager.LoadKDString("其他", "002002030022573", SubSystemType.BOS);
                        }
                        // repeatTimes counts how many ids share a name: 2 on the first repeat and
                        // one more for each later repeat.
                        if (dic.ContainsValue(displayValue))
                        {
                            if (repeatTimes.ContainsKey(displayValue))
                            {
                                repeatTimes[displayValue] = repeatTimes[displayValue] + 1;
                            }
                            else
                            {
                                repeatTimes[displayValue] = 2;
                            }
                        }
                        dic[fId] = displayValue;
                    }
                    Dictionary<string, string> repeatAndNoNamesIds = new Dictionary<string, string>();
                    // Suffixes count down in dictionary order, and the first holder is included.
                    // Example: ids a, b, c all named "N" get "N3", "N2" and "N1".
                    foreach (string item in repeatTimes.Keys)
                    {
                        int rept = repeatTimes[item];
                        foreach (string ki in dic.Keys)
                        {
                            if (dic[ki] == item)
                            {
                                repeatAndNoNamesIds[ki] = item + rept.ToString();
                                rept--;
                            }
                            if (rept == 0)
                            {
                                break;
                            }
                        }
                    }
                    foreach (string item in repeatAndNoNamesIds.Keys)
                    {
                        dic[item] = repeatAndNoNamesIds[item];
                    }
                    return dic;
                }
            }
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// 获取sql过滤条件
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="businessChartObj"></param>
        /// <returns></returns>
        public string GetFilterString(Context ctx, DynamicObject businessChartObj)
        {
            // Public form that also ANDs in the user's data-rule filter, because callers run this
            // filter on their own without LoadDynamicObjectData.
            return GetFilterString(ctx, businessChartObj, true);
        }

        /// <summary>
        /// 获取过滤条件
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="businessChartObj"></param>
        /// <param name="filterObject">仅当前图表使用，跟随当前显示的列表</param>
        /// <returns></returns>
        public string GetFilterString(Context ctx, DynamicObject businessChartObj, FilterObject filterObject)
        {
            return GetFilterString(ctx, businessChartObj, true, filterObject);
        }

        /// <summary>
        /// ANDs up to four parts in order: the chart's own time range and data range; the stored
        /// condition's FilterSetting turned into SQL when filterObj is non-null; the condition's
        /// organization isolation setting; and the data-rule filter when needJoinRuleFilter is set.
        /// A chart with no FFILTERID skips the two condition parts.
        /// </summary>
        private string GetFilterString(Context ctx, DynamicObject businessChartObj, bool needJoinRuleFilter, FilterObject filterObj = null)
        {
            string filterString = GetFilterString(businessChartObj);
            string classifyCondition = string.Empty;
            string lsiolationCondition = string.Empty;
            string filterId = (businessChartObj["FFILTERID"] ?? "").ToString();
            if (!StringUtils.IsEmpty(filterId))
            {
                BusinessChartCondition businessChartCondition = CreateBusinessChartCondition(ctx, filterId);
                if (filterObj != null && !string.IsNullOrWhiteSpace(businessChartCondition.FilterSetting))
                {
                    classifyCondition = businessChartCondition.FilterSetting;
                    // The temporary filter object gets the field list of the data-source form, so
                    // FilterSqlBuilder can resolve the field keys that the stored setting uses.
                    // The builder is given the system date and time from ITimeService.
                    FilterObject tempFilterObj = new FilterObject();
                    tempFilterObj.FilterMetaData = GetCachedFilterMetaData(ctx);
                    IMetaDataService svcIMetaDataService = ServiceHelper.GetService<IMetaDataService>();
                    FormMetadata formMetadata = GetFormMetadata(ctx, businessChartObj["FDATASOURCEOBJECT"].ToString());
                    BusinessInfo info = formMetadata.BusinessInfo;
                    InitFieldList(info, tempFilterObj, ctx);
                    tempFilterObj.Setting = businessChartCondition.FilterSetting;
                    ITimeService svcITime = ServiceHelper.GetService<ITimeService>();
                    FilterSqlBuilder sqlFilterBuilder = new FilterSqlBuilder(ctx, svcITime.GetSystemDateTime(ctx));
                    classifyCondition = sqlFilterBuilder.BuildFilterSQL(tempFilterObj, true);
                    filterString = StringUtils.JoinFilterString(filterString, classifyCondition, "AND");

                }
                if (!string.IsNullOrWhiteSpace(businessChartCondition.SqlIsolationOrgListSetting))
                {
                    // The isolation text may contain the token ORGID[-1000]; every occurrence is
                    // replaced by the current organization id before the text is ANDed in.
                    lsiolationCondition = businessChartCondition.SqlIsolationOrgListSetting;
                    //替换Json模式的默认ORG数据
                    lsiolationCondition = lsiolationCondition.Replace("ORGID[-1000]", ctx.CurrentOrganizationInfo.ID.ToString());//Json模式
                    filterString = StringUtils.JoinFilterString(filterString, lsiolationCondition, "AND");
                }
            }
            if (needJoinRuleFilter)
            {
                FormMetadata formMetadata = GetFormMetadata(ctx, businessChartObj["FDATASOURCEOBJECT"].ToString());
                QueryInfo queryInfo = new QueryInfo(formMetadata.BusinessInfo);
                IPermissionService service = ServiceHelper.GetService<IPermissionService>();
                // The data rule is loaded for the data-source form under the same permission item
                // id that GetCanViewIdList uses.
                DataRuleFilterParamenter pamenter = new DataRuleFilterParamenter(queryInfo.Businessinfo.GetForm().Id)
                {
                    BusinessInfo = queryInfo.Businessinfo,
                    PermissionItemId = "6e44119a58cb4a8e86f6c385e14a17ad"
                };
                DataRuleFilterObject Filter = ServiceHelper.GetService<IPermissionService>().LoadDataRuleFilter(ctx, pamenter);
                filterString = StringUtils.JoinFilterString(filterString, Filter.FilterString, "AND");
            }
            return filterString;
        }
        /// <summary>
        /// 得到过滤的元数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private FilterMetaData GetCachedFilterMetaData(Context ctx)
        {
            ICommonFilterService service = ServiceHelper.GetService<ICommonFilterService>();
            return service.GetFilterMetaData(ctx, string.Empty);
        }

        /// <summary>
        /// 初始化过滤对象
        /// </summary>
        /// <param name="billBusinessInfo"></param>
        /// <param name="filterObject"></param>
        /// <param name="ctx"></param>
        private void InitFieldList(BusinessInfo billBusinessInfo, FilterObject filterObject, Context ctx)
        {
            // Adds one filter field for each query select field whose key segment names a field of
            // the form and whose visibility is not Hide. For flex-property select fields a
            // matching field from the flex form is passed along. dctFlexFormMetadata keeps flex
            // form metadata loaded during this call, so each flex form is loaded only once.
            QueryInfo qinfo = billBusinessInfo.GetQueryInfo();
            List<SelectField> selectFields = qinfo.SelectFields;
            Dictionary<string, FormMetadata> dctFlexFormMetadata = new Dictionary<string, FormMetadata>();
            foreach (SelectField selectField in selectFields)
            {
                // StringUtils.GetString picks one '.'-separated segment of the select key, which
                // is then looked up as a form field.
                string key = StringUtils.GetString(selectField.Key, 1, ".");
                Field field = billBusinessInfo.GetField(key);
                if (field != null && selectField.Visible != Enu_SelectFieldVisble.Hide)
                {
                    Field refField = GetFlexPropAppearance(selectField, field, ctx, ref dctFlexFormMetadata);
                    AddFilterField(filterObject, selectField, field, refField);
                }

            }

        }

        /// <summary>
        /// Returns the field that a select key's second segment names inside the flex form linked
        /// to a RelatedFlexGroupField. It returns null when there is no such segment, the field is
        /// of another kind, the link has no business info, or the flex form lacks that key.
        /// Metadata is loaded once per form id and kept in the dictionary.
        /// </summary>
        private Field GetFlexPropAppearance(SelectField selectField, Field relateFlexField, Context ctx, ref Dictionary<string, FormMetadata> dctFlexFormMetadata)
        {
            Field refField = null;
            //辅助属性名称，eg:1.FLotProperty2    1.FEntry.FLotProperty2
            string key = StringUtils.GetString(selectField.Key, 2, ".");
            //过滤辅助属性全名称
            if (string.IsNullOrWhiteSpace(key))
            {
                return refField;
            }
            //非分录辅助属性字段
            if (!(relateFlexField is RelatedFlexGroupField))
            {
                return refField;
            }
            //获取辅助资料业务对象
            if (((RelatedFlexGroupField)relateFlexField).RelateFlexBusinessInfo == null)
            {
                return refField;
            }
            string formId = ((RelatedFlexGroupField)relateFlexField).RelateFlexBusinessInfo.GetForm().Id;
            FormMetadata metadata = null;
            dctFlexFormMetadata.TryGetValue(formId, out metadata);
            if (metadata == null)
            {
                IMetaDataService svcMetaData = ServiceHelper.GetService<IMetaDataService>();
                metadata = svcMetaData.Load(ctx, formId, true) as FormMetadata;
                if (metadata != null)
                {
                    dctFlexFormMetadata.Add(formId, metadata);
                }
            }

            if (metadata != null)
            {
                Field flexField = metadata.BusinessInfo.GetField(key);
                if (flexField != null)
                {
                    refField = flexField;
                }
            }
            return refField;
        }

        private void AddFilterField(FilterObject filterObject, SelectField selectField, Field field, Field refField = null)
        {
            // Select fields without the FilterVisible bit are not offered as filter fields.
            if ((selectField.Visible & Enu_SelectFieldVisble.FilterVisible) != Enu_SelectFieldVisble.FilterVisible)
            {
                return;
            }

            FilterField filterField;

            // The complex lookup type is tested first because this code also treats it as a
            // SelectLookUpField, so the general lookup branch would otherwise catch it.
            if (selectField is SelectComplexLookUpField)//辅助属性框字段初始化
            {
                filterField = new FilterLookUpField();
                ((FilterLookUpField)filterField).LookUpField = ((SelectLookUpField)((SelectComplexLookUpField)selectField)).LookUpField;
                ((FilterLookUpField)filterField).SrcFieldName = ((SelectComplexLookUpField)selectField).DispalyFieldName2;
            }
            else if (selectField is SelectLookUpField)//基础资料初始化
            {
                filterField = new FilterLookUpField();
                ((FilterLookUpField)filterField).LookUpField = ((SelectLookUpField)selectField).LookUpField;
                ((FilterLookUpField)filterField).SrcFieldName = ((SelectLookUpField)selectField).DispalyFieldName;
            }
            else if (selectField is SelectFlexLookUpField)//辅助资料
            {
                filterField = new FilterLookUpField();
                ((FilterLookUpField)filterField).LookUpField = ((SelectFlexLookUpField)selectField).LookUpField2;
                ((FilterLookUpField)filterField).SrcFieldName = ((SelectFlexLookUpField)selectField).DispalyFieldName2;
            }
            else
            {
                filterField = new FilterField();
            }

            filterField.Caption = selectField.Caption;
            filterField.FieldName = selectField.Key;
            filterField.Seq = field.ListTabIndex;
            filterField.EntityKey = field.EntityKey;
            filterField.FieldType = selectField.FieldType;
            filterField.CompareGroupID = field.ConditionType;

            // A base property field with a source field takes its comparison group from that
            // source field and not from its own condition type.
            if (field is BasePropertyField && ((BasePropertyField)field).SourceField != null)
            {
                filterField.CompareGroupID = ((BasePropertyField)field).SourceField.ConditionType;
            }
            filterField.EntityCaption = field.Entity.Name;
            filterField.ElementTypeID = field.ElementType;

            filterObject.AddField(filterField);

        }

        /// <summary>
        /// 创建图表实体类方式2
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="businessChart"></param>
        /// <param name="formMetadata"></param>
        /// <param name="businessChartObj"></param>
        /// <param name="chartData"></param>
        /// <returns></returns>
        private JSONObject CreateChartJSONObject(Context ctx, Kingdee.BOS.Core.BusinessChart.BusinessChart businessChart, FormMetadata formMetadata, DynamicObject businessChartObj, DynamicObject[] chartData)
        {
            // Works on full entity rows and sums in memory. The result maps X text to a map from
            // gather value to summed Y. A month gather value is cut to the first day of its month,
            // so 2023-05-17 and 2023-05-02 both add to 2023-05-01. Without gathering, the gather
            // value is the X text itself, so each X gets one point.
            JSONObject chart = CreateChartFrame(businessChart);
            Dictionary<string, Dictionary<object, double>> dictionYAndXValues = new Dictionary<string, Dictionary<object, double>>();

            //先depatch到point点
            foreach (DynamicObject item in chartData)
            {
                double yValue = 0;
                double.TryParse(GetFiledValue(ctx, item, businessChart.YField, formMetadata), out yValue);
                object xRealValue = null;
                string xTextValue = GetFiledValue(ctx, item, businessChart.XField, formMetadata);
                if (businessChart.IsGatherByMonth || businessChart.IsGatherByStatus)
                {
                    xRealValue = GetFiledValue(ctx, item, businessChart.IsGatherByMonth ? businessChart.GatherTimeField : businessChart.GatherStatusField, formMetadata);
                    if (businessChart.IsGatherByMonth)
                    {
                        DateTime curDat;
                        if (DateTime.TryParse((xRealValue ?? "").ToString(), out curDat))
                        {
                            xRealValue = new DateTime(curDat.Year, curDat.Month, 1);
                        }
                    }

                }
                else
                {
                    xRealValue = xTextValue;
                }
                Dictionary<object, double> curxValueAndYValueDic = null;
                if (dictionYAndXValues.ContainsKey(xTextValue))
                {
                    curxValueAndYValueDic = dictionYAndXValues[xTextValue];
                }
                else
                {
                    curxValueAndYValueDic = new Dictionary<object, double>();
                    dictionYAndXValues[xTextValue] = curxValueAndYValueDic;
                }
                if (curxValueAndYValueDic.ContainsKey(xRealValue))
                {
                    curxValueAndYValueDic[xRealValue] = curxValueAndYValueDic[xRealValue] + yValue;
                }
                else
                {
                    curxValueAndYValueDic[xRealValue] = yValue;
                }
            }

            JSONArray store = new JSONArray();

            #region 柱状，饼图
            if (businessChart.GatherType == "0" || businessChart.Style == "2")
            {
                Dictionary<string, double> points = new Dictionary<string, double>();
                foreach (string seriesName in dictionYAndXValues.Keys)
                {
                    foreach (object xnode in dictionYAndXValues[seriesName].Keys)
                    {
                        // All series are flattened into one; points.Add throws if two series share
                        // a gather key.
                        points.Add((xnode ?? "").ToString(), dictionYAndXValues[seriesName][xnode]);
                    }
                }
                AddSeries(store, (businessChartObj["FName"] ?? "").ToString(), points);
            }
            #endregion

            #region 柱状折线图，区间折线图
            else
            {
                foreach (string seriesName in dictionYAndXValues.Keys)
                {
                    //柱状折线图
                    if (businessChart.IsGatherByMonth)
                    {
                        // Each parsed date is inserted before the first stored date that is
                        // greater or equal, which is an insertion sort in ascending order. Keys
                        // that do not parse as dates are dropped from the series.
                        Dictionary<DateTime, double> map = new Dictionary<DateTime, double>();
                        List<DateTime> sorted = new List<DateTime>();
                        foreach (object xnode in dictionYAndXValues[seriesName].Keys)
                        {
                            DateTime time;
                            if (DateTime.TryParse((xnode ?? "").ToString(), out time))
                            {
                                bool isInserted = false;
                                map.Add(time, dictionYAndXValues[seriesName][xnode]);
                                if (sorted.Count > 0)
                                {
                                    for (int i = 0; i < sorted.Count; i++)
                                    {
                                        if (sorted[i] >= time)
                                        {
                                            sorted.Insert(i, time);
                                            isInserted = true;
                                            break;
                                        }
                                    }
                                }
                                if (!isInserted)
                                {
                                    sorted.Add(time);
                                }
                            }
                        }
                        // The map is rebuilt in sorted order before AddSeries turns each date into
                        // a point.
                        Dictionary<DateTime, double> sortedMap = new Dictionary<DateTime, double>();
                        foreach (DateTime item in sorted)
                        {
                            sortedMap.Add(item, map[item]);
                        }
                        AddSeries(store, seriesName, sortedMap);
                    }
                    //区间折线图、堆叠柱状图
                    else
                    {
                        Dictionary<string, double> points = new Dictionary<string, double>();
                        foreach (object xnode in dictionYAndXValues[seriesName].Keys)
                        {
                            points.Add((xnode ?? "").ToString(), dictionYAndXValues[seriesName][xnode]);
                        }
                        // The cut flag depends on the number of series, not on the points in each
                        // series: it is set when there are more than six.
                        AddSeries(store, seriesName, points, (dictionYAndXValues.Keys.Count > maxNeedCutStrCount));
                    }
                }
            }
            #endregion

            chart["seriespointsstore"] = store;
            return chart;
        }

        /// <summary>
        /// 创建图标基础框架
        /// </summary>
        /// <param name="businessChart"></param>
        /// <returns></returns>
        private static JSONObject CreateChartFrame(Kingdee.BOS.Core.BusinessChart.BusinessChart businessChart)
        {
            // The key combines "chart" with the display index, so index 3 gives "chart3". Style
            // "2" picks the pie no-data image. datetimeunit is "month" only when gathering by
            // month.
            string chartName = "chart" + businessChart.DisplayIndex.ToString();
            JSONObject chart = new JSONObject();
            chart["key"] = chartName;
            chart["xtitle"] = businessChart.XTitle;
            chart["ytitle"] = businessChart.YTitle;
            chart["xtype"] = "kdchart";
            chart["style"] = businessChart.Style;
            chart["nodataimg"] = businessChart.Style == "2" ? "images/silverlight/default/2.0/icon_piaChartNoData.png" : "images/silverlight/default/2.0/icon_chartNoData.png";
            chart["displayindex"] = businessChart.DisplayIndex;
            chart["datetimeunit"] = businessChart.IsGatherByMonth ? "month" : "";
            return chart;
        }

        /// <summary>
        /// Drops zeros from the end of a decimal text but never touches the first two decimal
        /// digits. The loop stops before index 1, so "12.3400" becomes "12.34" and "1.5000" becomes
        /// "1.50". Text without a dot, or not ending in 0, is returned unchanged.
        /// </summary>
        private string GetDecimalValue(DynamicObject data, DecimalField field)
        {
            string result = (data[getFieldKey(field)] ?? "").ToString();
            if (result.Contains(".") && result.EndsWith("0"))
            {
                string[] values = result.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                int zeroCount = 0;
                for (int i = values[1].Length - 1; i > 1; i--)
                {
                    if (values[1][i] == '0')
                    {
                        zeroCount++;
                    }
                }
                result = zeroCount > 0 ? result.Substring(0, result.Length - zeroCount) : result;
            }
            return result;
        }

        /// <summary>
        /// 添加一组solidseries的数据
        /// </summary>
        /// <param name="store">数据集合容器</param>
        /// <param name="name">系列标题</param>
        /// <param name="pointvalues">数据集合</param>
        private void AddSeries(JSONArray store, string name, Dictionary<string, double> pointvalues, bool needCutXText = false)
        {
            // Emits one series whose points use the same text for xvalue and xtext. A blank name
            // becomes "other". Points follow the dictionary's key enumeration.
            JSONObject seriesobj = new JSONObject();
            seriesobj["name"] = name.IsNullOrEmptyOrWhiteSpace() ? ResManager.LoadKDString("其他", "002002030022573", SubSystemType.BOS) : name;
            JSONArray points = new JSONArray();
            foreach (string xValue in pointvalues.Keys)
            {
                JSONObject pointobj = new JSONObject();
                pointobj["xvalue"] = xValue; //无时间类型
                pointobj["yvalue"] = pointvalues[xValue];
                pointobj["xtext"] = xValue;
                points.Add(pointobj);
            }
            seriesobj["points"] = points;
            store.Add(seriesobj);
        }

        /// <summary>
        /// 添加一组solidseries的数据，以时间为x坐标
        /// </summary>
        /// <param name="store">数据集合容器</param>
        /// <param name="name">系列标题</param>
        /// <param name="pointvalues">数据集合</param>
        private void AddSeries(JSONArray store, string name, Dictionary<DateTime, double> pointvalues)
        {
            // Date-keyed variant: each entry becomes a time point through AddTimePoint with its
            // default month mask.
            JSONObject seriesobj = new JSONObject();
            seriesobj["name"] = name.IsNullOrEmptyOrWhiteSpace() ? ResManager.LoadKDString("其他", "002002030022573", SubSystemType.BOS) : name;
            JSONArray points = new JSONArray();
            foreach (DateTime xValue in pointvalues.Keys)
            {
                AddTimePoint(points, xValue, pointvalues[xValue]);
            }
            seriesobj["points"] = points;
            store.Add(seriesobj);
        }

        /// <summary>
        /// 添加时间数据点
        /// </summary>
        /// <param name="points"></param>
        /// <param name="xvalue"></param>
        /// <param name="yvalue"></param>
        /// <param name="mask"></param>
        private void AddTimePoint(JSONArray points, DateTime xvalue, double yvalue, string mask = null)
        {
            // Without a mask, the localized month pattern resource is used. xvalue stays a
            // DateTime and xtext is that date formatted with the mask.
            if (StringUtils.IsEmpty(mask))
            {
                mask = ResManager.LoadKDString("MM月", "002014030021505", SubSystemType.BOS);
            }
            JSONObject pointobj = new JSONObject();
            pointobj["xvalue"] = xvalue;
            pointobj["yvalue"] = yvalue;
            pointobj["xtext"] = xvalue.ToString(mask);
            points.Add(pointobj);
        }

        /// <summary>
        /// 加载动态实体数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="queryInfo"></param>
        /// <param name="sqlBuilderParameter"></param>
        /// <param name="isGroupBySql"></param>
        /// <returns></returns>
        private DynamicObject[] LoadDynamicObjectData(Context ctx, QueryInfo queryInfo, SqlBuilderParameter sqlBuilderParameter, Kingdee.BOS.Core.BusinessChart.BusinessChart businessChart, bool isGroupBySql = true)
        {
            // Builds the list SQL for the chart's fields and filter, adds the SQL-rule data
            // permission filter, and runs it. In the grouped path the rows are untyped and shaped
            // by the GROUP BY columns. Otherwise the rows use the builder's type, and
            // LoadReferenceObject fills referenced objects that GetFiledValue can read names from.
            IDBService service = ServiceHelper.GetService<IDBService>();

            //如果sql中存在参数，但是sqlparam参数为null需要创建空参数表
            if (sqlBuilderParameter.SqlParams == null)
            {
                // A filter with '@' placeholders but no parameter list gets an empty list, so the
                // data rule's parameters can be added to it below.
                if (sqlBuilderParameter.FilterClauseWihtKey != null && sqlBuilderParameter.FilterClauseWihtKey.Contains("@"))
                {
                    sqlBuilderParameter.SqlParams = new List<SqlParam>();
                }
            }

            IPermissionService dataRuleService = ServiceHelper.GetService<IPermissionService>();
            DataRuleFilterParamenter parm = new DataRuleFilterParamenter(queryInfo.Businessinfo.GetForm().Id, DataRuleFilterVersion.SqlRule)
            {
                BusinessInfo = queryInfo.Businessinfo,
                PermissionItemId = "6e44119a58cb4a8e86f6c385e14a17ad"
            };
            DataRuleFilterObject result = ServiceHelper.GetService<IPermissionService>().LoadDataRuleFilter(ctx, parm);
            // The data rule's SQL parameters are merged into the builder's list, and its text is
            // set as DataRuleFilterString, not joined into FilterClauseWihtKey.
            ListUtils.AddSqlParams(sqlBuilderParameter.SqlParams, result.SQLFilterParams);
            sqlBuilderParameter.DataRuleFilterString = result.FilterString;

            ListSqlBuilderDirectSQL builder = new ListSqlBuilderDirectSQL(ctx, queryInfo, sqlBuilderParameter);
            string sql = string.Empty;
            // Only the first SQL statement from BuildSqlForList is used.
            string strSql = builder.BuildSqlForList(ref sql)[0];
            SqlParam[] strSqlParams = builder.SqlParams.ToArray();
            if (isGroupBySql)
            {
                //如果是图表的实现方式是3的则使用分组SQL
                strSql = CreateGroupBySql(strSql, queryInfo, businessChart);
                return service.ExecuteDynamicObject(ctx, strSql, null, null, System.Data.CommandType.Text, strSqlParams).ToArray();
            }
            else
            {
                DynamicObject[] chartData = service.ExecuteDynamicObject(ctx, strSql, builder.DynamicObjectType, null, System.Data.CommandType.Text, strSqlParams).ToArray();
                //===========加载引用属性==============
                service.LoadReferenceObject(ctx, chartData, builder.DynamicObjectType, false);
                return chartData;
            }
        }

        /// <summary>
        /// 创建组合SQL
        /// SELECT SUM(FKEY),X,YEAR FROM (被组合的原始SQL) T 
        /// GROUP BY YEAR(FDATE),X
        /// </summary>
        /// <param name="strSql"></param>
        /// <param name="queryInfo"></param>
        /// <param name="businessChart"></param>
        /// <returns></returns>
        private string CreateGroupBySql(string strSql, QueryInfo queryInfo, Kingdee.BOS.Core.BusinessChart.BusinessChart businessChart)
        {
            // Wraps the list SQL as a derived table t. It sums Y under Y's own key, keeps the X
            // grouping column, and for month gathering adds MONTH*0.01+YEAR under the time field's
            // key, so May 2023 becomes 2023.05. Rows group by that value (or by the status column)
            // and X, or by X alone when not gathering. Output columns keep the field keys, so
            // CreateChartJSONObject reads them with the same keys.
            StringBuilder retSql = new StringBuilder();
            string yFieldKey = getFieldKey(businessChart.YField);
            string xFieldRealKey = GetRealXFieldKey(queryInfo, businessChart);
            retSql.Append("SELECT ");
            retSql.Append("SUM").Append("(t.").Append(yFieldKey).Append(")")
                .Append(" AS ").Append(yFieldKey).Append(",t.").Append(xFieldRealKey);//查询Y坐标字段,和X坐标字段分组字段
            if (businessChart.IsGatherByMonth)
            {
                string xFieldKey = getFieldKey(businessChart.GatherTimeField);
                retSql.Append(",MONTH(t.").Append(xFieldKey).Append(")*0.01+YEAR(t.").Append(xFieldKey).Append(")")
                    .Append(" AS ").Append(xFieldKey);
                retSql.Append(" FROM (").Append(strSql).Append(") t ");
                retSql.Append(" GROUP BY ").Append("MONTH(t.").Append(xFieldKey).Append(")*0.01+YEAR(t.").Append(xFieldKey).Append(")")
                    .Append(",t.").Append(xFieldRealKey);
            }
            else if (businessChart.IsGatherByStatus)
            {
                string xFieldKey = getFieldKey(businessChart.GatherStatusField);
                retSql.Append(",t.").Append(xFieldKey);
                retSql.Append(" FROM (").Append(strSql).Append(") t ");
                retSql.Append(" GROUP BY").Append(" t.").Append(xFieldKey).Append(",t.").Append(xFieldRealKey);
            }
            else
            {
                retSql.Append(" FROM (").Append(strSql).Append(") t ");
                retSql.Append(" GROUP BY").Append(" t.").Append(xFieldRealKey);
            }
            return retSql.ToString();
        }

        /// <summary>
        ///   获取基础资料类型的X坐标字段FormId
        /// </summary>
        /// <param name="queryInfo"></param>
        /// <param name="businessChart"></param>
        /// <returns></returns>
        private string GetXFieldFormId(QueryInfo queryInfo, Kingdee.BOS.Core.BusinessChart.BusinessChart businessChart)
        {
            // Returns the form id that a base-data X field looks up, or null for any other field,
            // which makes GetXFieldDisplayDatas return an empty map.
            if (businessChart.XField is BaseDataField)
            {
                return (businessChart.XField as BaseDataField).LookUpObject.FormId;
            }
            return null;
        }

        /// <summary>
        /// 获取实际的取数Key,如果是基础资料类型的字段则取可能会是字段ID
        /// </summary>
        /// <param name="queryInfo"></param>
        /// <param name="businessChart"></param>
        /// <returns></returns>
        private string GetRealXFieldKey(QueryInfo queryInfo, Kingdee.BOS.Core.BusinessChart.BusinessChart businessChart)
        {
            // For a lookup select field the key of the base-data field plus "_Id" is returned, so
            // key K gives "K_Id". The complex lookup type uses its control field. Any other field
            // returns its plain key.
            SelectField selectField = queryInfo.GetSelectField(getFieldKey(businessChart.XField));
            //如果是基础资料型则返回ID，不然取出数据来后Key为对象，该对象无法被分组
            if (selectField != null && selectField is SelectLookUpField)
            {
                SelectLookUpField slookUpField = (SelectLookUpField)selectField;
                BaseDataField baseDataField = null;
                if (selectField is SelectComplexLookUpField)
                {
                    baseDataField = ((SelectComplexLookUpField)selectField).ControlField;
                }
                else
                {
                    baseDataField = (BaseDataField)slookUpField.LookUpField;
                }
                return baseDataField.Key + "_Id";
            }
            return getFieldKey(businessChart.XField);
        }

        /// <summary>
        /// 获取sql过滤条件
        /// </summary>
        /// <param name="businessChartObj"></param>
        /// <returns></returns>
        private string GetFilterString(DynamicObject businessChartObj)
        {
            // Builds the chart's own conditions. A time range applies only when a key is set; each
            // bound applies only when stored as a DateTime and is written as {ts'yyyy-M-d
            // HH:mm:ss'}, and an end of DateTime.MinValue is skipped. Range values split on ',' or
            // ';' form an IN list with single quotes doubled: "A,B;C" gives key in ('A','B','C').
            StringBuilder filterSB = new StringBuilder();
            string timeRangeKey = (businessChartObj["FTIMERANGEKEY"] ?? "").ToString();
            if (!StringUtils.IsEmpty(timeRangeKey))
            {
                if (businessChartObj["FTIMERANGESTART"] is DateTime)
                {
                    DateTime startTime;
                    DateTime.TryParse(businessChartObj["FTIMERANGESTART"].ToString(), out startTime);
                    string startTimeSt = "{ts'" + startTime.ToString("yyyy-M-d HH:mm:ss") + "'}";
                    filterSB.Append(timeRangeKey).Append(">=").Append(startTimeSt);
                }
                if (businessChartObj["FTIMERANGEEND"] is DateTime)
                {
                    DateTime endTime;
                    DateTime.TryParse(businessChartObj["FTIMERANGEEND"].ToString(), out endTime);
                    if (endTime != DateTime.MinValue)
                    {
                        string endTimeSt = "{ts'" + endTime.ToString("yyyy-M-d HH:mm:ss") + "'}";
                        if (!StringUtils.IsEmpty(filterSB.ToString()))
                        {
                            filterSB.Append(" AND ");
                        }
                        filterSB.Append(timeRangeKey).Append("<=").Append(endTimeSt);
                    }
                }
            }
            string dataRangeKey = (businessChartObj["FDATARANGEKEY"] ?? "").ToString();
            if (!StringUtils.IsEmpty(dataRangeKey))
            {
                string dataRangeValues = (businessChartObj["FDATARANGEVALUE"] ?? "").ToString();
                if (!StringUtils.IsEmpty(dataRangeValues))
                {
                    if (!StringUtils.IsEmpty(filterSB.ToString()))
                    {
                        filterSB.Append(" AND ");
                    }
                    filterSB.Append(dataRangeKey).Append(" in ('").Append(dataRangeValues.Replace("'", "''").Replace(",", "','").Replace(";", "','")).Append("')");
                }
            }
            return filterSB.ToString();
        }

        /// <summary>
        /// 创建图表过滤条件对象
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="filterId"></param>
        /// <returns></returns>
        private BusinessChartCondition CreateBusinessChartCondition(Context ctx, string filterId)
        {
            // Fills a condition object with the id, the condition form's id, the table of its
            // first entity and its primary key name. The permission service's GetDataRule then
            // returns it with the stored settings read by GetFilterString.
            string tableName = "BOS_BusinessChartCondition";

            FormMetadata metaData = GetFormMetadata(ctx, tableName);
            BusinessChartCondition condition = (BusinessChartCondition)(new BusinessChartCondition
            {
                Id = filterId,
                DataRuleFormId = tableName,
                DataRuleTable = metaData.BusinessInfo.GetEntity(0).TableName,
                PrimaryKey = metaData.BusinessInfo.GetForm().PkFieldName
            });
            IPermissionService service = ServiceHelper.GetService<IPermissionService>();
            condition = service.GetDataRule(ctx, condition) as BusinessChartCondition;
            return condition;
        }

        /// <summary>
        /// 创建SQLBuilderParameter参数（方式3）
        /// </summary>
        /// <param name="businessChart"></param>
        /// <param name="businessChartObj"></param>
        /// <param name="filterString"></param>
        /// <param name="queryInfo"></param>
        /// <returns></returns>
        private SqlBuilderParameter CreateFilterParam(Kingdee.BOS.Core.BusinessChart.BusinessChart businessChart, DynamicObject businessChartObj, string filterString, QueryInfo queryInfo)
        {
            // Sets the filter only when non-empty, selects the chart's field keys, and adds the
            // entity tables those keys need.
            List<string> selectFieldKey = GetSelectFieldKeys(businessChart, businessChartObj);

            SqlBuilderParameter sqlBuilderParameter = new SqlBuilderParameter();
            if (!StringUtils.IsEmpty(filterString))
            {
                sqlBuilderParameter.FilterClauseWihtKey = filterString;
            }
            sqlBuilderParameter.SelectedFieldKeys = selectFieldKey;
            SetSelectEntityTables(queryInfo, sqlBuilderParameter);
            return sqlBuilderParameter;
        }

        /// <summary>
        /// 设置用户选择的表
        /// </summary>
        /// <param name="queryInfo"></param>
        /// <param name="sqlBuilderParameter"></param>
        private void SetSelectEntityTables(QueryInfo queryInfo, SqlBuilderParameter sqlBuilderParameter)
        {
            // Finds the entity tables of query select fields whose FieldName matches a selected
            // key, ignoring case, and that have a table. It adds each table not yet in
            // SelectEntityTables, so tables already there are not added twice.
            var allEntityTableKeys = queryInfo.SelectFields.Where(x => sqlBuilderParameter.SelectedFieldKeys.Count(key => StringUtils.EqualsIgnoreCase(key, x.FieldName)) > 0 && x.EntityTable != null).ToList().Select(x => x.EntityTable.Key).Distinct();

            if (sqlBuilderParameter.SelectEntityTables == null)
            {
                //可能多选字段
                sqlBuilderParameter.SelectEntityTables = new List<EntityTable>();
            }
            //用查询字段取表
            IEnumerable<EntityTable> allEntities = queryInfo.EntityTables.Where(x => allEntityTableKeys.Contains(x.Key));
            foreach (EntityTable item in allEntities)
            {
                if (!sqlBuilderParameter.SelectEntityTables.Contains(item))
                {
                    sqlBuilderParameter.SelectEntityTables.Add(item);
                }
            }
        }

        /// <summary>
        /// 获取用户选择的字段(方式3)
        /// </summary>
        /// <param name="businessChart"></param>
        /// <param name="businessChartObj"></param>
        /// <returns></returns>
        private List<string> GetSelectFieldKeys(Kingdee.BOS.Core.BusinessChart.BusinessChart businessChart, DynamicObject businessChartObj)
        {
            // Keys are added in the order status gather field, time gather field, Y, then X; each
            // field may add its display path too.
            List<string> selectFieldKey = new List<string>();
            if (businessChart.IsGatherByStatus)
            {
                AddSelectFieldKeys(businessChart.GatherStatusField, selectFieldKey);
            }
            if (businessChart.IsGatherByMonth)
            {
                AddSelectFieldKeys(businessChart.GatherTimeField, selectFieldKey);
            }
            AddSelectFieldKeys(businessChart.YField, selectFieldKey);
            AddSelectFieldKeys(businessChart.XField, selectFieldKey);
            return selectFieldKey;
        }

        /// <summary>
        /// Adds the field's key. A base-data field also adds its display field path, key plus "."
        /// plus SrcDisplayFieldName. A field without FieldName that is controlled by a base-data
        /// field adds that control field's display path.
        /// </summary>
        private void AddSelectFieldKeys(Field field, List<string> list)
        {
            list.Add(getFieldKey(field));
            if (field is BaseDataField)
            {
                list.Add(getFieldKey(field) + "." + (field as BaseDataField).SrcDisplayFieldName);
            }
            else if (StringUtils.IsEmpty(field.FieldName) && field.ControlField is BaseDataField)
            {
                list.Add(getFieldKey(field.ControlField) + "." + (field.ControlField as BaseDataField).SrcDisplayFieldName);

            }
        }

        /// <summary>
        /// 取得字段Key
        /// </summary>
        /// <param name="field"></param>
        /// <returns></returns>
        // The text of a field's value in a row of the chart's list query: the row's column of the field's key, a
        // referenced object by its name (or id).
        private string GetFiledValue(Context ctx, DynamicObject item, Field field, FormMetadata formMetadata)
        {
            // A null field or a key that is not a property of the row gives an empty string; a
            // referenced object without a Name property gives its primary key value.
            string key = field == null ? null : getFieldKey(field);
            object value = key != null && item.DynamicObjectType.Properties.Contains(key) ? item[key] : null;
            DynamicObject refObj = value as DynamicObject;
            if (refObj != null)
            {
                value = refObj.DynamicObjectType.Properties.Contains("Name") ? refObj["Name"] : refObj.GetPrimaryKeyValue();
            }
            return value == null ? string.Empty : value.ToString();
        }

        private string getFieldKey(Field field)
        {
            // A field without a key falls back to ControlFieldKey when it is a base property field
            // or is controlled by a base-data field. Otherwise the possibly empty key is returned.
            string key = (field.Key);
            if (string.IsNullOrEmpty(key))
            {
                if (field is BasePropertyField || (field.ControlField is BaseDataField))
                {
                    return field.ControlFieldKey;
                }
            }
            return key;
        }

        //获取业务对象的元数据
        private FormMetadata GetFormMetadata(Context ctx, string formid)
        {
            // Loads any form's metadata by id through the metadata service and casts it to
            // FormMetadata.
            IMetaDataService svcMeta = ServiceHelper.GetService<IMetaDataService>();
            return (FormMetadata)svcMeta.Load(ctx, formid, true);
        }

        #endregion
        /// <summary>
        /// 判断当前用户是否已存在同名图表
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="chartName"></param>
        /// <param name="pkid"></param>
        /// <returns></returns>
        public bool IsExistsSameName(Context ctx, string chartName, string pkid = null)
        {
            // Compares the trimmed chart name, ignoring case, with the user's chart names in the
            // log locale, so " Sales " matches "sales". When pkid is given, that chart is excluded
            // so a chart being edited does not clash with itself.
            string strSql = string.Format(@"SELECT L.FNAME FROM {0} C
                            INNER JOIN {1} L ON C.FID=L.FID AND L.FLOCALEID ={2}
                            WHERE C.FCREATORID ={3} ", "T_BAS_BUSINESSCHART", "T_BAS_BUSINESSCHART_L", ctx.LogLocale.LCID, ctx.UserId);
            List<SqlParam> paramList = new List<SqlParam>();
            if (!StringUtils.IsEmpty(pkid))
            {
                strSql = strSql + " AND C.FID <>@FID";
                paramList.Add(new SqlParam("@FID", System.Data.DbType.AnsiString, pkid));
            }
            DynamicObjectCollection names = DBUtils.ExecuteDynamicObject(ctx, strSql, null, null, System.Data.CommandType.Text, paramList.ToArray());
            if (null == names || names.Count == 0)
            {
                return false;
            }
            foreach (DynamicObject item in names)
            {
                if (StringUtils.EqualsIgnoreCase(item["FNAME"].ToString().Trim(), chartName.Trim()))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

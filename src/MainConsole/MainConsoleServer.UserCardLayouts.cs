/*
 * Reads and writes H5 workbench data for the main console server. It groups users' layout cards
 * into a per-user dictionary, looks up localized names, updates card parameters, records
 * privacy-consent rows and reads the user's saved layout key. GetCurrentUserLayoutSolution gathers
 * the layout solutions a user may use from up to four ORM loads: standard ones behind a
 * function-permission check, and custom ones assigned by user, by role, or created or preset. It
 * keeps only those with BillStatus "C", not forbidden and a non-blank WorkName, sorts them newest
 * first and picks a default. It calls GetUserCurrentLoginLayoutType, so both rely on the user
 * parameters "CurrentLayout" and "isshowedguidestdconsole".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.Contracts;
using Kingdee.BOS;
using Kingdee.BOS.Util;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.MainConsole;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.DataEntity.KDH5Card;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Permission;
using System.Web.Script.Serialization;

namespace Kingdee.BOS.App.Core.MainConsole
{
    public partial class MainConsoleServer : IMainConsoleServer
    {
        #region 手机工作台-用户存档信息
        /// <summary>
        ///批量获取所有用户的手机关联表  (1.66.6已优化）
        ///0:菜单，1卡片 2：框架 3：监控页面
        ///4：基于白蓝皮肤的工作台
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userIds"></param>
        /// <returns></returns>
        public Dictionary<int, List<Html5CardInfo>> GetUsersHtml5LayoutCardList(Context ctx, List<int> userIds)
        {
            // Each layout row is joined to its business group and to each card detail of that
            // group, so one user yields one row per card; names come from left-joined localized
            // tables and may be empty.
            StringBuilder sb = new StringBuilder();
            sb.Append(@"SELECT T.FLAYOUTTYPE,T.FUSERID, T.FLAYOUTNO, GP.FENTRYID FGROUPID,DT.FDETAILID FCARID ,DT.FCARDTYPE, DT.FPARAMETER FCARITEMIDS
                        ,GPL.FTITLE GROUPNAME,dtL.FCARDNAME
                        FROM  T_BAS_H5USERLAYOUT  T
                        INNER JOIN T_BAS_BUSINESSGROUP GP ON GP.FID =  T.FID
                        INNER JOIN T_BAS_CARDDETAIL DT ON DT.FENTRYID = GP.FENTRYID
                        LEFT JOIN  T_BAS_CARDDETAIL_L DTL ON DTL.FDETAILID = DT.FDETAILID AND  DTL.FLOCALEID=@FLOCALEID 
                        LEFT JOIN  T_BAS_BUSINESSGROUP_L GPL ON GPL.FENTRYID = GP.FENTRYID AND  GPL.FLOCALEID=@FLOCALEID ");
            // With an empty list, -99999 is added to the caller's own list so the OR chain below
            // still produces a well-formed "where ( ... )" clause.
            if (userIds.Count <= 0)
            {
                userIds.Add(-99999);
            }
            // Builds "where ( T.FUSERID =a or T.FUSERID =b ... )": the first id opens the bracket
            // and the last id closes it, so one id gives "where ( T.FUSERID =5 ) ". Ids are ints,
            // so they are formatted straight into the SQL text.
            for (int i = 0; i < userIds.Count; i++)
            {
                if (i == 0)
                {
                    sb.AppendFormat(" where ( T.FUSERID ={0} ", userIds[i]);
                }
                else
                {
                    sb.AppendFormat(" or T.FUSERID ={0} ", userIds[i]);
                }
                if (i == userIds.Count - 1)
                {
                    sb.AppendFormat(" ) ");
                }
            }
            // Rows come back ordered by user id, but grouping below is done by dictionary key, so
            // that order is not required for correctness.
            sb.Append(" order by T.FUSERID asc");
            // Falls back to locale 2052 when the context carries no user locale; the same
            // parameter filters both localized joins.
            int locale = 2052;
            if (ctx.UserLocale != null)
            {
                locale = ctx.UserLocale.LCID;
            }
            List<SqlParam> param = new List<SqlParam>();
            param.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, locale));
            Dictionary<int, List<Html5CardInfo>> usershtml5 = new Dictionary<int, List<Html5CardInfo>>();
            List<Html5CardInfo> cards = new List<Html5CardInfo>();
            Html5CardInfo card = new Html5CardInfo();
            int userId = 0;
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sb.ToString(), param))
            {
                while (reader.Read())
                {
                    // The user id is read as a long and narrowed to int to match the dictionary
                    // key type.
                    userId = DictionaryUtils.Long2Int(reader["FUSERID"]);
                    card = new Html5CardInfo
                    {
                        LayoutType = reader["FLAYOUTTYPE"].ToString(),//布局，传统布局还是卡片
                        LayoutNo = reader["FLAYOUTNO"].ToString(),
                        Groupid = reader["FGROUPID"].ToString(),
                        Carid = reader.GetInt32(4),
                        Cardtype = reader["FCARDTYPE"].ToString(),
                        StrParameter = reader["FCARITEMIDS"].ToString(),
                        GroupName = reader["GROUPNAME"].ToString(),
                        CardName = reader["FCARDNAME"].ToString()
                    };
                    // The first card for a user creates that user's list; later cards are appended
                    // to it. Users with no rows get no dictionary entry at all.
                    if (usershtml5.ContainsKey((int)userId))
                    {
                        usershtml5[userId].Add(card);
                    }
                    else
                    {
                        cards = new List<Html5CardInfo>();
                        cards.Add(card);
                        usershtml5.Add(userId, cards);
                    }
                }
            }
            return usershtml5;
        }
        #endregion

        public string GetSchemaName(Context ctx, string schemaId)
        {
            // Returns the filter scheme's description in the current user's language. Unlike the
            // layout query, this reads ctx.UserLocale.LCID with no fallback, so a context without
            // a user locale fails here.
            string sql = @"SELECT FDESCRIPTION FROM T_BAS_FILTERSCHEME_L WHERE FSCHEMEID=@FSCHEMEID AND FLOCALEID=@FLOCALEID";
            SqlParam[] _params = {
                                   new SqlParam("@FSCHEMEID", KDDbType.String, schemaId),
                                   new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID)
                               };
            // string.Empty is passed as the fallback value for ExecuteScalar.
            return DBUtils.ExecuteScalar<string>(ctx, sql, string.Empty, _params);
        }


        /// <summary>
        /// 更新桌面卡片参数 
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="cardId"></param>
        /// <param name="cardInfo"></param>
        /// <param name="CardType"></param>
        public void UpdteDataViewCardParmInfo(Context ctx, string cardId, string cardInfo, DataViewCardType CardType)
        {
            //变更卡片参数
            if (CardType == DataViewCardType.Standard)
            {
                // Standard cards store their parameter string on T_BAS_CARDDETAIL keyed by
                // FDETAILID.
                string sql = "update T_BAS_CARDDETAIL set FPARAMETER =@FPARAMETER WHERE FDETAILID=@FDETAILID";
                DBUtils.Execute(ctx, sql, new List<SqlParam>{ 
                new SqlParam("@FPARAMETER", KDDbType.String, cardInfo) , 
                new SqlParam("@FDETAILID", KDDbType.String, cardId) 
                });
            }
            else
            {
                // Every non-Standard card type is written to T_BAS_STDAPPTODOLISTCARD instead,
                // where cardId is matched against FID; the parameter is still named @FDETAILID.
                string sql = "update T_BAS_STDAPPTODOLISTCARD set FPARAMETER =@FPARAMETER WHERE FID=@FDETAILID";
                DBUtils.Execute(ctx, sql, new List<SqlParam>{ 
                new SqlParam("@FPARAMETER", KDDbType.String, cardInfo) , 
                new SqlParam("@FDETAILID", KDDbType.String, cardId) 
                });
            }
        }



        public string GetNameByDetailFuncId(Context ctx, string detailFuncId)
        {
            // The locale is fixed at 2052 here rather than taken from ctx, so the name comes back
            // in that locale's text whatever the user's language.
            string sql = @"SELECT FNAME FROM T_META_CONSOLEDETAIL_L WHERE FDetailFuncId = @FDetailFuncId AND FLOCALEID =2052";
            SqlParam param = new SqlParam("@FDetailFuncId", KDDbType.String, detailFuncId);
            return DBUtils.ExecuteScalar<string>(ctx, sql, "", new SqlParam[] { param });
        }

        /// <summary>
        /// 用户隐私政策授权大数据采集-插入数据
        /// </summary>
        /// <remarks>
        /// 用户授权后，向表T_BAS_USERPRIVACYSTATICS中插入一条记录
        /// 目的是为大数据采集用户授权登录情况。
        /// </remarks>
        /// <param name="ctx"></param>
        /// <param name="inst_Code"></param>
        /// <param name="isAgress"></param>
        public void InsertDataForUserPrivacyBigDataCollection(Context ctx, string inst_Code, bool isAgress)
        {
            // The client-reported IP in ClientInfo, when present, overrides the context-level
            // IpAddress.
            string ip = ctx.IpAddress;
            if(ctx.ClientInfo != null)
            {
                ip = ctx.ClientInfo.IpAddress;
            }
            string privacy_version = KDConfiguration.Current.PrivacyPolicyVersion;
            // Takes a single new id from the table's sequence, so each call inserts exactly one
            // row with a fresh FID.
            var id = Contracts.ServiceFactory.GetDBService(ctx).GetSequenceInt64(ctx, "T_BAS_USERPRIVACYSTATICS", 1).First();
            string insertSql = "INSERT INTO T_BAS_USERPRIVACYSTATICS(FID,FUSERID,FInst_Code,FOperationTime,FIsAgree,FDBID,FCLIENTTYPE,FIPADDRESS,FVERSION) VALUES (@FID,@FUSERID,@FInst_Code,@FOperationTime,@FIsAgree,@FDBID,@FCLIENTTYPE,@FIPADDRESS,@FVERSION);";
            List<SqlParam> parameter = new List<SqlParam>()
            {
                new SqlParam("@FID",KDDbType.Int64,id),
                new SqlParam("@FUSERID",KDDbType.Int64,ctx.UserId),
                new SqlParam("@FInst_Code",KDDbType.AnsiString,inst_Code),
                new SqlParam("@FOperationTime",KDDbType.DateTime,DateTime.Now),
                new SqlParam("@FIsAgree",KDDbType.AnsiString,isAgress?'1':'0'),
                new SqlParam("@FDBID",KDDbType.AnsiString,ctx.DBId),
                new SqlParam("@FCLIENTTYPE",KDDbType.AnsiString,ctx.ClientType.ToString()),
                new SqlParam("@FIPADDRESS",KDDbType.AnsiString,ip),
                new SqlParam("@FVERSION",KDDbType.AnsiString,privacy_version)
            };
            DBUtils.Execute(ctx, insertSql, parameter);
        }

        /// <summary>
        /// 获取H5卡片列表允许显示的列数
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public int GetH5CardLayoutAllowDisplayCols(Context ctx)
        {
            // The column count is a constant 4, and ctx is not consulted.
            int allowCols = 4;
            return allowCols;
        }


        /// <summary>
        /// 获取用户最近一次登录时使用的布局
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public string GetUserCurrentLoginLayoutType(Context ctx, long userid, out bool isShowedGuideStdConsole)
        {
            string layout = string.Empty;
            isShowedGuideStdConsole = true;
            var service = Contracts.ServiceFactory.GetUserParameterService(ctx);
            // The layout is kept as a serialized user parameter under "CurrentLayout", loaded with
            // " " as the form id; its Key holds values such as "CardLayout", "ClassicalLayout" or
            // "tbCardSkin_<solution id>", which GetCurrentUserLayoutSolution matches on.
            string value = service.Load(ctx, " ", userid, "CurrentLayout");
            H5LayOutChangEnity obj = new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<H5LayOutChangEnity>(value);
            if (obj != null && obj.Key != null)
            {
                layout = obj.Key;
            }
            // The guide flag is true whenever the "isshowedguidestdconsole" parameter holds any
            // non-blank text, and false when it is missing or blank.
            string isShowGuidCosnole = service.Load(ctx, " ", userid, "isshowedguidestdconsole");
            if (string.IsNullOrWhiteSpace(isShowGuidCosnole))
            {
                isShowedGuideStdConsole = false;
            }
            return layout;
        }


        /// <summary>
        /// 获取当前用户系统预设和自定义的工作台方案
        /// </summary>
        /// <returns></returns>
        public List<H5LayoutSolution> GetCurrentUserLayoutSolution(Context ctx, out H5LayoutSolution defalutlayout)
        {
            defalutlayout = null;
            IViewService viewService = Contracts.ServiceFactory.GetViewService(ctx);
            List<H5LayoutSolution> vailsolutions = new List<H5LayoutSolution>();
            H5LayoutSolution soloution = null;
            OQLFilter filter = new OQLFilter();
            DynamicObject[] datas = null;
            bool IsStdConsoleSol = false;

            // User 16394 skips the standard-solution load as well as the role and creator loads
            // below, and only receives custom solutions assigned to it directly.
            if (ctx.UserId != 16394L)
            {
                //先查询标准工作台的方案
                string sql = @"FIsStdConsole='1' AND (FID=301 OR FID=361 OR FID=380 OR FID=330)";
                // H5 clients see every standard solution; other client types are limited to the
                // four listed FIDs.
                string ssql = ctx.ClientType == ClientType.H5 ? "FIsStdConsole='1'" : sql;
                datas = viewService.Load(ctx,
                     "BOS_H5CardLayoutSolution",
                     null,
                     OQLFilter.CreateHeadEntityFilter(ssql));
                if (datas != null)
                {
                    for (int i = 0; i < datas.Length; i++)
                    {
                        var solu = datas[i];
                        if (solu != null)
                        {
                            // Each standard solution is kept only when the user passes the
                            // function permission named in FPERMISSIONID on the form in
                            // FSTDCONSOLEFORMID, and then also passes the status filter.
                            var permisservices = ServiceHelper.GetService<IPermissionService>();
                            BusinessObject busObj = new Kingdee.BOS.Core.Permission.BusinessObject() { Id = ObjectUtils.GetString(solu["FSTDCONSOLEFORMID"]) };
                            var checkResult = permisservices.FuncPermissionAuth(ctx, busObj, ObjectUtils.GetString(solu["FPERMISSIONID"]));
                            if (checkResult.Passed)
                            {
                                soloution = CreateH5LayoutSolution(ctx, solu);
                                if (soloution.BillStatus == "C" && !soloution.ForbidStatus
                                    && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(soloution.WorkName))
                                {
                                    vailsolutions.Add(soloution);
                                }
                            }

                        }
                    }
                    // The list starts empty, so a non-zero count here means at least one standard
                    // solution survived. The flag is used later to decide whether the
                    // standard-console guide should be shown.
                    if (vailsolutions.Count > 0)
                    {
                        IsStdConsoleSol = true;
                    }
                }
            }
            // The same filter object is reused, so it is cleared before the user-membership and
            // custom-only conditions are added.
            filter.Clear();
            filter.Add(new OQLFilterHeadEntityItem()
            {
                EntityKey = "FEntityUser",
                FilterString = string.Format("FUserIdList = {0}", ctx.UserId)//用户成员过滤
            });
            filter.Add(new OQLFilterHeadEntityItem()
            {
                FilterString = "FIsStdConsole='0'"//过滤自定义的  标准工作台的方案有可能会有预置的白蓝设置
            });
            datas = viewService.Load(ctx,
                 "BOS_H5CardLayoutSolution",
                 null,
                 filter);
            if (datas != null)
            {
                // These rows are added without the duplicate check used below. Standard solutions
                // already in the list carry FIsStdConsole='1', so they cannot clash with these.
                foreach (var solu in datas)
                {
                    soloution = CreateH5LayoutSolution(ctx, solu);
                    if (soloution.BillStatus == "C" && !soloution.ForbidStatus
                        && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(soloution.WorkName))
                    {
                        vailsolutions.Add(soloution);
                    }
                }
            }
            if (ctx.UserId != 16394L)
            {
                var roleservices = ServiceHelper.GetService<IPermissionService>();
                List<Role> roles = roleservices.GetUserRoles(ctx, ctx.UserId);
                if (roles.Count > 0)
                {
                    filter.Clear();
                    filter.Add(new OQLFilterHeadEntityItem()
                    {
                        EntityKey = "FEntryRole",
                        FilterString = string.Format("FUserRoleId in ({0})", string.Join(",", roles.Select(x => x.Id).ToArray()))//角色过滤
                    });
                    filter.Add(new OQLFilterHeadEntityItem()
                    {
                        FilterString = "FIsStdConsole='0'"//过滤自定义的  标准工作台的方案有可能会有预置的白蓝设置
                    });

                    datas = viewService.Load(ctx,
                          "BOS_H5CardLayoutSolution",
                          null,
                          filter);
                    if (datas != null)
                    {
                        foreach (var dyobj in datas)
                        {
                            // Skips solutions already collected by id, so a solution assigned to
                            // the user both directly and through a role appears once.
                            if (vailsolutions.Count(x => x.SoultionID == Convert.ToInt32(dyobj["Id"])) == 0)
                            {
                                soloution = CreateH5LayoutSolution(ctx, dyobj);
                                if (soloution.BillStatus == "C" && !soloution.ForbidStatus
                                    && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(soloution.WorkName))
                                {
                                    vailsolutions.Add(soloution);
                                }

                            }
                        }
                    }

                }
                //获取用户创建的
                datas = viewService.Load(ctx,
                       "BOS_H5CardLayoutSolution",
                       null,
                       OQLFilter.CreateHeadEntityFilter(string.Format("FIsStdConsole='0' AND (FCreateUserId={0} or (FIsSysPreset='1' and FIsOnlySelf='0'))", ctx.UserId)));
                if (datas != null)
                {
                    foreach (var dyobj in datas)
                    {
                        if (vailsolutions.Count(x => x.SoultionID == Convert.ToInt32(dyobj["Id"])) == 0)
                        {
                            soloution = CreateH5LayoutSolution(ctx, dyobj);
                            if (soloution.BillStatus == "C" && !soloution.ForbidStatus
                                && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(soloution.WorkName))
                            {
                                vailsolutions.Add(soloution);
                            }

                        }
                    }
                }
            }
            if (vailsolutions.Count > 0)
            {
                // Newest modification first, with creation time breaking ties; every choice of
                // default below relies on this order.
                var vals = vailsolutions.OrderByDescending(p => p.ModifyTime).ThenByDescending(p => p.CreateTime).ToList();

                // The current solution is the newest custom one. It is null only when the list
                // holds standard solutions alone.
                H5LayoutSolution curSoloution = vals.FirstOrDefault(x => !x.IsStdConsole);
                bool isShowedGuideStdConsole = true;
                string cukey = GetUserCurrentLoginLayoutType(ctx, ctx.UserId, out isShowedGuideStdConsole);
                if (curSoloution == null)
                {
                    // Only standard solutions exist here. A saved key "tbCardSkin_<id>" selects
                    // that solution; a blank key takes the newest. If the key matches none, the
                    // non-standard fallback also finds nothing, so defalutlayout stays null.
                    if (vals.Count > 0)
                    {
                        curSoloution = !ObjectUtils.IsNullOrEmptyOrWhiteSpace(cukey) ? vals.FirstOrDefault(x => cukey == "tbCardSkin_" + x.SoultionID.ToString()) : vals.FirstOrDefault();
                        curSoloution = curSoloution == null ? vals.FirstOrDefault(x => !x.IsStdConsole) : curSoloution;
                        if (curSoloution != null)
                        {
                            defalutlayout = curSoloution;
                            defalutlayout.IsShowedGuideStdConsole = false;//不引导
                            defalutlayout.IsFirstDefalut = false;
                        }
                        return vals;
                    }
                    else
                    {
                        defalutlayout = null;
                        return new List<H5LayoutSolution>();
                    }
                }
                else
                {
                    // Set on the shared object, so whichever branch below assigns curSoloution to
                    // defalutlayout starts from true.
                    curSoloution.IsShowedGuideStdConsole = true;//标准引导页面只会引导一次
                    // A blank key, or one of the two plain layout names, counts as coming from
                    // login rather than from a previously chosen solution.
                    bool byLogin = string.IsNullOrWhiteSpace(cukey) || cukey == "CardLayout" || cukey == "ClassicalLayout";
                    if (byLogin)
                    {
                        if (string.IsNullOrWhiteSpace(cukey))
                        {
                            List<SelectorItemInfo> SelectorItems = new List<SelectorItemInfo>();
                            SelectorItems.Add(new SelectorItemInfo("FCreateDate"));
                            SelectorItems.Add(new SelectorItemInfo("FUserAccount"));
                            SelectorItems.Add(new SelectorItemInfo("FName"));
                            // A blank key means no layout has been saved yet. The user's account
                            // creation date is compared with the oldest solution's creation time.
                            // If the user record is missing, defalutlayout stays null.
                            var userInfoObj = viewService.Load(ctx,
                              "SEC_User",
                              SelectorItems,
                              OQLFilter.CreateHeadEntityFilter("FUserID=" + ctx.UserId)).FirstOrDefault();
                            if (userInfoObj != null)
                            {
                                defalutlayout = curSoloution;
                                var createTime = vals.Min(x => x.CreateTime);
                                //新注册的用户引导到自定义的  老用户引导到标准工作台
                                if (Convert.ToDateTime(userInfoObj["FCreateDate"]) > createTime)
                                {
                                    defalutlayout.IsFirstDefalut = false;
                                    defalutlayout.IsShowedGuideStdConsole = (IsStdConsoleSol && !isShowedGuideStdConsole) ? false : true;
                                }
                                else
                                {
                                    defalutlayout.IsFirstDefalut = true;
                                }
                            }

                        }
                        else
                        {
                            // For "CardLayout" or "ClassicalLayout" the newest custom solution
                            // becomes the default, marked as the first default.
                            defalutlayout = curSoloution;
                            defalutlayout.IsFirstDefalut = true;
                        }
                    }
                    else//切换到之前使用的布局
                    {
                        int lid = 0;
                        // Strips the prefix and parses the rest, so "tbCardSkin_301" gives 301; a
                        // match becomes the default, otherwise curSoloution does. The guide flag
                        // is recomputed only when parsing succeeds.
                        if (int.TryParse(cukey.Replace("tbCardSkin_", ""), out lid))
                        {
                            defalutlayout = vals.FirstOrDefault(x => x.SoultionID == lid);
                            if (defalutlayout == null)
                            {
                                defalutlayout = curSoloution;
                            }

                            isShowedGuideStdConsole = (IsStdConsoleSol && !isShowedGuideStdConsole) ? false : true;
                        }
                        // Any key except "tbCardSkin_-100" replaces the parsed choice with the
                        // newest custom solution and clears IsFirstDefalut. So "tbCardSkin_301"
                        // still ends on curSoloution, and only -100 keeps the match found above.
                        if (cukey != "tbCardSkin_-100")
                        {
                            defalutlayout = curSoloution;
                            defalutlayout.IsFirstDefalut = false;
                        }
                        // Writes the guide flag onto whichever object ended up as the default.
                        // When the key did not parse, this is the value read from the user
                        // parameter.
                        defalutlayout.IsShowedGuideStdConsole = isShowedGuideStdConsole;
                    }
                }
                return vals;
            }
            else
            {
                return new List<H5LayoutSolution>();
            }
        }
    }
}

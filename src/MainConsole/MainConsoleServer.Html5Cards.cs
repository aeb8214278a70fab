/*
 * Serves the HTML5 main console: monthly online-time statistics for the current user, the
 * catalogue of cards a user can add, the per-user card cache table, card layouts and standard-app
 * menu layouts, and the user lists used when precomputing card caches. Every method works through
 * DBUtils or the view service directly and keeps no state between calls. GetHtml5BaseCardList
 * calls GetBusinessGroupObjByFormId to match each quick-view scheme to its business object.
 * CardCacheData picks GetCardCacheInsertItem or GetCardCacheUpdateItem from the requested
 * operation and runs the SQL it returns.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Core.MainConsole;
using Kingdee.BOS.Core.NetworkCtrl;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Util;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Orm;
using System.Linq;
using System.Text;
using Kingdee.BOS.BusinessEntity.MainConsole;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Resource;

namespace Kingdee.BOS.App.Core.MainConsole
{ 
    public partial class MainConsoleServer : IMainConsoleServer
    {
         /// <summary>
        /// 获取用户最近N个月在线时长
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="months">月数</param>
        /// <returns>key:月份 value:在线时长（分钟）</returns>
        public Dictionary<string, int> GetDurationOnLineCurUser(Context ctx, int months)
        {
            // Keys are "yyyyMM" month strings and values are minutes capped at 720. If neither
            // query returns rows, the dictionary comes back empty.
            Dictionary<string, int> durationOnLine = new Dictionary<string, int>();

            // The window runs from the first day of the month `months` months back up to, but not
            // including, the first day of the current month, so the current month is never
            // counted. For example, with months = 3 during May, it covers February, March and
            // April.
            String strsql = string.Format(@"select FMonth, sum(FTOTALDURATION) AS Duration from T_BAS_USERLOGINMONTH where FUSERID = {0} and FMonth < {{ts'{1}'}} and FMonth >= {{ts'{2}'}} group by FMonth order by FMonth asc", ctx.UserId, DateTime.Parse(DateTime.Now.ToString("yyyy-MM") + "-01").ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Parse(DateTime.Now.ToString("yyyy-MM") + "-01").AddMonths(-months).ToString("yyyy-MM-dd HH:mm:ss"));
            DataTable result = DBUtils.ExecuteDataSet(ctx, strsql).Tables[0];
            if (result == null || result.Rows.Count < 1)
            {
                return durationOnLine;
            }
            else
            {
                //以登录月为基准
                String yearMonth;
                int minutes;
                foreach (DataRow row in result.Rows)
                {
                    // FMonth holds a date inside the month, so formatting it as "yyyyMM" gives one
                    // key per grouped row.
                    DateTime monthStart = DateTime.Parse(row["FMonth"].ToString());
                    yearMonth = monthStart.ToString("yyyyMM");
                    minutes = Convert.ToInt32(row["Duration"].ToString());
                    //月最大值720分钟
                    minutes = minutes > 720 ? 720 : minutes;
                    // The indexer assignment lets a later row with the same key replace an earlier
                    // value instead of throwing.
                    durationOnLine[yearMonth] = minutes;
                }

                //获得每个月的日常在线情况
                strsql = string.Format(@"select Month, FLOOR(SUM(duration)/60) AS Duration FROM (select Concat(convert(varchar, Year(flogintime)), convert(varchar, MONTH(flogintime)) ) as Month, DATEDIFF(flogintime, FLOGOFFTIME) as duration from T_BAS_USERLOGINSTATISTICS where FUSERID ='{0}' and FLOGOFFTIME IS NOT NULL and flogintime < {{ts'{1}'}} and flogintime >= {{ts'{2}'}} ) Ta group by Month order by Month asc",ctx.UserId, DateTime.Parse(DateTime.Now.ToString("yyyy-MM") + "-01").ToString("yyyy-MM-dd HH:mm:ss"), DateTime.Parse(DateTime.Now.ToString("yyyy-MM") + "-01").AddMonths(-months).ToString("yyyy-MM-dd HH:mm:ss"));
                {
                    // The second query reads raw login and logoff sessions, sums them per month
                    // and floors the sum divided by 60. Rows without a logoff time are skipped. If
                    // it returns nothing, the monthly-table figures from the first pass are
                    // returned as they are.
                    result = DBUtils.ExecuteDataSet(ctx, strsql).Tables[0];
                    if (result == null || result.Rows.Count < 1)
                    {
                        return durationOnLine;
                    }
                    foreach (DataRow row in result.Rows)
                    {
                        // The month key is built by concatenating the year with an unpadded month
                        // number, so single-digit months yield five characters.
                        var monthhh = row["Month"].ToString().Trim();
                        // Inserting "0" after the four-digit year pads the key. For example,
                        // "20237" becomes "202307" and now matches the "yyyyMM" keys from the
                        // first pass, while "202311" is left unchanged.
                        yearMonth = monthhh.Length == 5 ? monthhh.Insert(4, "0") : monthhh;                        
                        minutes = Convert.ToInt32(row["Duration"].ToString());
                        //月最大值720分钟
                        minutes = minutes > 720 ? 720 : minutes;
                        // Where both passes produce the same month, this session-based value
                        // overwrites the one from the monthly table.
                        durationOnLine[yearMonth] = minutes as int? ?? 0;
                    }
                    return durationOnLine;
                }
            }
        }
        /// <summary>
        /// 获取卡片清单(包含GroupFormId参数,用于排序)
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns> 
       
        public DynamicObject[] GetHtml5BaseCardList(Context ctx)
        {
            // The result concatenates the static base cards with one synthetic data-view card per
            // quick-view scheme visible to the user.
            var viewService = ServiceFactory.GetViewService(ctx);
            // 构建过滤条件
            var filter = new OQLFilter();
            StringBuilder sbFilter = new StringBuilder();
            // The filter keeps chart-base cards and objects based on the HTML5 base card, excludes
            // DevType 2, and removes the listed card ids one by one.
            sbFilter.Append("FDevType<>2 AND ((FBASEOBJECTID='BOS_H5BaseCard'  AND FID<>'BOS_H5ChartBase') or  FBASEOBJECTID='BOS_H5ChartBase')");
            sbFilter.Append(" AND  FID<>'BOS_H5DataViewCard' ");
            sbFilter.Append(" AND  FID<>'BOS_H5DemoChartCard' ");
            sbFilter.Append(" AND  FID<>'BOS_H5ChartWorkReport' ");
            sbFilter.Append(" AND  FID<>'BOS_H5ChartFormReport'");
            sbFilter.Append(" AND  FID<>'BOS_H5ChartProcessReport'");
            sbFilter.Append(" AND  FID<>'BOS_H5ChartBusinessProcessReport'");
            sbFilter.Append(" AND  FID<>'BOS_H5InfoCard'");

            filter.Add(new OQLFilterHeadEntityItem() { FilterString = sbFilter.ToString() });

            //加载所有系统对象
            var formList = viewService.Load(ctx, "BOS_ObjectType", null, filter);
            // Cards with an empty SubSystemId are dropped, so every remaining entry can be grouped
            // by subsystem.
            formList = formList.Where(a => Kingdee.BOS.Util.ObjectUtils.IsNullOrEmptyOrWhiteSpace(Kingdee.BOS.Util.ObjectUtils.GetString(a["SubSystemId"])) == false).ToArray();
            for (int i = 0; i < formList.Length; i++)
            {
                DynamicObject subystem = formList[i]["SubSystemId"] as DynamicObject;
                // Only the subsystem whose Id equals this fixed value gets its name replaced with
                // the localized string and its top class set to Id 60 with the same name.
                if ((subystem != null) && (subystem["Id"] != null) && (subystem["Id"].ToString() == "54509cd86ca479"))
                {
                    subystem["Name"] = ResManager.LoadKDString("基础管理", "002002030036864", SubSystemType.BOS);
                    DynamicObject TopClassId = subystem["TopClassId"] as DynamicObject;
                    TopClassId["Id"] = 60;
                    TopClassId["Name"] = ResManager.LoadKDString("基础管理", "002002030036864", SubSystemType.BOS);
                }
                // Every static card gets DevType -1. The synthetic cards below store the scheme
                // FID in DevType instead, so the two kinds can be told apart.
                formList[i]["DevType"] = -1;
            }

            // For each user (including the shared user -1) and form, the inner query keeps the
            // scheme with the smallest FID among enabled or unflagged rows. It then joins the
            // object's localized name for the current locale and restricts the result to the
            // current user or -1.
            string sql = string.Format(
                        @"SELECT DISTINCT A.FID,A.FUSERID,A.FFORMID,A.FSEQ,A.FISH5DATACARD,A.FFORMID,A.FSCHEMEID,L.FNAME,L.FLOCALEID FROM T_META_OBJECTTYPE T 
                                        LEFT JOIN T_META_OBJECTTYPE_L L ON T.FID=L.FID 
                                        INNER JOIN (
	                                    SELECT B.* FROM T_BAS_QUICKVIEWSCHEME B
	                                    WHERE EXISTS(
	                                            SELECT FID FROM 
		                                        (
			                                        SELECT A.FUSERID,A.FFORMID,MIN(FID) FID FROM T_BAS_QUICKVIEWSCHEME A
			                                        WHERE  (A.FUSERID=-1 OR A.FUSERID={0}) AND (A.FENABLE='1' OR A.FENABLE IS NULL) 
			                                        GROUP BY A.FUSERID,A.FFORMID			
		                                        ) A WHERE  A.FID = B.FID  
	                                        )
                                        ) A
                                        ON T.FID=A.FFORMID WHERE (A.FUSERID=-1 OR A.FUSERID={0})  AND L.FLOCALEID={1}
                                        ORDER BY A.FFORMID DESC",
                        ctx.UserId.ToString(),
                        ctx.UserLocale.LCID.ToString());
            // resultViews gets one slot per returned scheme row. Slots that never receive a card
            // stay null and are removed at the end.
            DataSet ds = DBUtils.ExecuteDataSet(ctx, sql);
            DataTable dt = ds.Tables[0];
            DynamicObject[] resultViews = new DynamicObject[dt.Rows.Count];
            if (dt.Rows.Count > 0)
            {
                // This builds an OR list of the scheme form ids, such as "( FID='a' OR  FID='b'
                // )", so one view-service load fetches all of their business objects.
                string sId = "(";

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (i == dt.Rows.Count - 1)
                    {
                        sId += string.Format(" FID='{0}' ", ds.Tables[0].Rows[i]["FFORMID"]);
                    }
                    else
                    {
                        sId += string.Format(" FID='{0}' OR ", ds.Tables[0].Rows[i]["FFORMID"]);
                    }
                }
                sId += ")";

                // 构建过滤条件
                filter = new OQLFilter();
                filter.Add(new OQLFilterHeadEntityItem() { FilterString = sId });

                //加载所有系统对象
                var formBusinessList = viewService.Load(ctx, "BOS_ObjectType", null, filter);

                // businessGroupobj is declared outside the loop. When a row's form id has no
                // matching object, the subsystem found for an earlier row is reused, and the row
                // is skipped only if nothing has matched yet.
                DynamicObject businessGroupobj = null;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var groupobj = GetBusinessGroupObjByFormId(formBusinessList, dt.Rows[i]["FFORMID"]);
                    // formList[0] acts as the template for every data-view card. Cloning it, and
                    // its subsystem separately, means the edits below never change the static card
                    // or another synthetic card.
                    var dataViewCard = (Kingdee.BOS.Orm.OrmUtils.Clone(formList[0],false,true)) as DynamicObject;
                    var subSystem = (Kingdee.BOS.Orm.OrmUtils.Clone(dataViewCard["SubSystemId"] as DynamicObject,false, true)) as DynamicObject;
                    if (groupobj != null)
                    {
                        businessGroupobj = groupobj["SubSystemId"] as DynamicObject;
                    }
                    if (businessGroupobj != null)
                    {
                        subSystem["Id"] = businessGroupobj["Id"];
                        subSystem["Name"] = businessGroupobj["Name"];
                        subSystem["TopClassId"] = businessGroupobj["TopClassId"] as DynamicObject;
                        dataViewCard["Id"] = "BOS_H5DataViewCard";
                        dataViewCard["Name"] = dt.Rows[i]["FNAME"];
                        // Name comes from the scheme's localized object name, DevType carries the
                        // scheme FID, and BaseObjectId_Id carries the form id. Id is fixed to the
                        // data-view card type.
                        dataViewCard["DevType"] = dt.Rows[i]["FID"];
                        dataViewCard["SubSystemId"] = subSystem;
                        dataViewCard["BaseObjectId_Id"] = dt.Rows[i]["FFORMID"];
                        resultViews[i] = dataViewCard;
                    }
                }
            }
            // This removes the slots left null when no business subsystem was found for a row.
            resultViews = resultViews.Where(a => ObjectUtils.IsNullOrEmptyOrWhiteSpace(ObjectUtils.GetString(a)) == false).ToArray();
            // Static cards come first, followed by the synthetic data-view cards in the query's
            // descending form-id order.
            DynamicObject[] ret = new DynamicObject[formList.Length + resultViews.Length];
            formList.CopyTo(ret, 0);
            if (resultViews.Length > 0)
            {
                resultViews.CopyTo(ret, formList.Length);
            }
            return ret;
        }
        /// <summary>
        /// 根据表单ID找对象模型
        /// </summary>
        /// <param name="dataViewGroupList"></param>
        /// <param name="formId"></param>
        /// <returns></returns>
        private DynamicObject GetBusinessGroupObjByFormId(DynamicObject[] dataViewGroupList, object formId)
        {
            DynamicObject businessGroupobj = null;
            // Returns the first object whose Id string equals formId, or null when formId is null,
            // the list is empty or nothing matches.
            if (formId != null && dataViewGroupList.Length > 0)
            {
                foreach (var dataViewObj in dataViewGroupList)
                {
                    if (string.Equals(dataViewObj["Id"].ToString(), formId.ToString()))
                    {
                        businessGroupobj = dataViewObj;
                        break;
                    }
                }
            }
            return businessGroupobj;
        }

        /// <summary>
        /// 更新某个表单下 工作台标准功能的常用功能卡片ID字段
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="functionId">表单id或常用功能id</param>
        /// <param name="cardId">卡片id</param>
        /// <param name="isUpdateByOftenFunctionId">是更新常用功能表单的卡片Id 还是  普通功能的卡片Id</param>
        public void UpdateCommonFunctionCardId(Context ctx, string functionId, int cardId, bool isUpdateByOftenFunctionId = true)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParam> paramList = new List<SqlParam>();
            // By default the row is matched on its own FID. Otherwise every row whose FSUBFUNCID
            // equals functionId and whose creator is the current user is updated, which can be
            // several rows.
            if (isUpdateByOftenFunctionId)
            {
                strSql.AppendFormat(string.Format(@"update T_BAS_FUNCTION set FCARDID={0} where FID=@FID", cardId));
                paramList.Add(new SqlParam("@FID", KDDbType.String, functionId));
            }
            else
            {
                strSql.AppendFormat(string.Format(@"update T_BAS_FUNCTION set FCARDID={0} where FSUBFUNCID=@FSUBFUNCID and FCREATORID={1}", cardId, ctx.UserId));
                paramList.Add(new SqlParam("@FSUBFUNCID", KDDbType.String, functionId));
            }
            DBUtils.Execute(ctx, strSql.ToString(), paramList);
        }
        /// <summary>
        /// 获取或更新卡片缓存数据
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="cardCacheDataObject"></param>
        /// <returns></returns>
        public CardCacheDataObject CardCacheData(Context ctx, CardCacheDataObject cardCacheDataObject)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParam> paramsList = new List<SqlParam>();
            // UserId is always overwritten from the context, so callers cannot read or write
            // another user's cache.
            cardCacheDataObject.UserId = (int)ctx.UserId;
            // Only the exact strings "update" and "insert" write. Any other OperateType, including
            // null, falls through to the read branch.
            if (cardCacheDataObject.OperateType == "update" || cardCacheDataObject.OperateType == "insert")
            {
                Html5CardInfo card = new Html5CardInfo();
                card.StrParameter = cardCacheDataObject.CardId.ToString();
                card.Cardtype = cardCacheDataObject.FormId;
                card.UserId = cardCacheDataObject.UserId;
                card.SchemaId = cardCacheDataObject.SchemaId;
                Tuple<string, List<SqlParam>> sqlTp;
                if (cardCacheDataObject.OperateType == "insert")
                {
                    sqlTp = GetCardCacheInsertItem(ctx, card, cardCacheDataObject.ValueObject);
                }
                else
                {
                    sqlTp = GetCardCacheUpdateItem(ctx, card, cardCacheDataObject.ValueObject);
                }
                DBUtils.Execute(ctx, sqlTp.Item1, sqlTp.Item2);
            }
            else
            {
                // Reading returns the stored value only if it was written after midnight today, so
                // cache entries expire at the start of each day.
                strSql.AppendFormat(
                    @"select FID,FCARDID,FFORMID,FUSERID,FLCID,FLASTUPDATETIME,FVALUEOBJECT,FSCHEMAID 
                                from T_BAS_CARDCACHEDATA
                                where  FFORMID=@FFORMID and FLCID=@FLCID and FLASTUPDATETIME>@FLASTUPDATETIME and FUSERID=@FUSERID"
                    );
                paramsList.Add(new SqlParam("@FFORMID", KDDbType.String, cardCacheDataObject.FormId));
                // Both the read filter and the insert use locale 2052, not the user's locale.
                paramsList.Add(new SqlParam("@FLCID", KDDbType.Int32, 2052));
                //原来是缓存1小时，现在决定缓存到凌晨
                paramsList.Add(new SqlParam("@FLASTUPDATETIME", KDDbType.DateTime, DateTime.Now.ToString("yyyy-MM-dd 00:00:00")));
                paramsList.Add(new SqlParam("@FUSERID", KDDbType.Int64, cardCacheDataObject.UserId));
                // Data-view cards are told apart by card id and scheme, and the newest FID wins.
                // Other card types match on form and user alone, and the first row returned is
                // used.
                if (cardCacheDataObject.FormId == "BOS_H5DataViewCard" || cardCacheDataObject.FormId == "BOS_H5SubSystemDataViewCard") //如果是Dataview就用cardid，否则用ID查找
                {
                    strSql.Append(" and FCARDID=@FCARDID ");
                    strSql.Append(" and FSCHEMAID=@FSCHEMAID "); //Dataview新增方案用，卡片类型的不用。
                    strSql.Append(" ORDER BY FID DESC");
                    paramsList.Add(new SqlParam("@FCARDID", KDDbType.Int32, cardCacheDataObject.CardId));
                    paramsList.Add(new SqlParam("@FSCHEMAID", KDDbType.String, cardCacheDataObject.SchemaId));
                }
                var result = DBUtils.ExecuteDataSet(ctx, strSql.ToString(), paramsList).Tables[0];
                // When no fresh row exists, ValueObject becomes an empty string and LastUpdateTime
                // is left as the caller supplied it. An empty value signals the caller to
                // recompute.
                if (result.Rows.Count > 0)
                {
                    cardCacheDataObject.ValueObject = (result.Rows[0]["FVALUEOBJECT"]) == null ? "" : result.Rows[0]["FVALUEOBJECT"].ToString();
                    cardCacheDataObject.LastUpdateTime = (result.Rows[0]["FLASTUPDATETIME"]) == null ? DateTime.Now : DateTime.Parse(result.Rows[0]["FLASTUPDATETIME"].ToString());
                }
                else
                {
                    cardCacheDataObject.ValueObject = "";
                }
            }
            return cardCacheDataObject;
        }
        /// <summary>
        /// 插入卡片缓存数据SQL及参数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="cardItem"></param>
        /// <param name="valueObj"></param>
        /// <returns></returns>
        public Tuple<string, List<SqlParam>> GetCardCacheInsertItem(Context ctx, Html5CardInfo cardItem, string valueObj)
        {
            IDBService s = ServiceFactory.GetService<IDBService>(ctx);
            // One id is reserved from the table's sequence for the new row. The row's timestamp is
            // set by the database with getdate().
            int[] innerIds = s.GetSequenceInt32(ctx, "T_BAS_CARDCACHEDATA", 1);
            string strSql =
                @" insert into T_BAS_CARDCACHEDATA(FID,FCARDID,FFORMID,FUSERID,FLCID,FLASTUPDATETIME,FVALUEOBJECT,FSCHEMAID) 
                            values(@FID,@FCARDID,@FFORMID,@FUSERID,@FLCID,getdate(),@FVALUEOBJECT,@FSCHEMAID)";
            List<SqlParam> parameters = new List<SqlParam>();
            parameters.Add(new SqlParam("@FID", KDDbType.Int32, innerIds[0]));
            // StrParameter holds the card id as text (CardCacheData sets it from CardId), so it
            // must parse as an int or the insert fails before any SQL runs.
            parameters.Add(new SqlParam("@FCARDID", KDDbType.Int32, int.Parse(cardItem.StrParameter)));
            parameters.Add(new SqlParam("@FFORMID", KDDbType.String, cardItem.Cardtype));
            parameters.Add(new SqlParam("@FUSERID", KDDbType.Int64, cardItem.UserId));
            parameters.Add(new SqlParam("@FLCID", KDDbType.Int32, 2052));
            parameters.Add(new SqlParam("@FVALUEOBJECT", KDDbType.String, valueObj));
            parameters.Add(new SqlParam("@FSCHEMAID", KDDbType.String, cardItem.SchemaId));
            return new Tuple<string, List<SqlParam>>(strSql, parameters);
        }
        /// <summary>
        /// 更新卡片缓存数据SQL及参数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="cardItem"></param>
        /// <param name="valueObj"></param>
        /// <returns></returns>
        public Tuple<string, List<SqlParam>> GetCardCacheUpdateItem(Context ctx, Html5CardInfo cardItem, string valueObj)
        {
            // Every row for the form and user is overwritten, and the timestamp is refreshed so
            // the read in CardCacheData treats the row as valid until the next midnight.
            string strSql =
           @"update T_BAS_CARDCACHEDATA set FLASTUPDATETIME=GETDATE(),FVALUEOBJECT =@FVALUEOBJECT
                         where  FFORMID=@FFORMID AND FUSERID=@FUSERID   ";

            List<SqlParam> parameters = new List<SqlParam>();
            parameters.Add(new SqlParam("@FVALUEOBJECT", KDDbType.String, valueObj));
            parameters.Add(new SqlParam("@FFORMID", KDDbType.String, cardItem.Cardtype));
            parameters.Add(new SqlParam("@FUSERID", KDDbType.Int64, cardItem.UserId));

            // For data-view card types the update also narrows to one card and scheme, matching
            // the lookup in CardCacheData. Other types update all rows for that form and user.
            if (cardItem.Cardtype == "BOS_H5DataViewCard" || cardItem.Cardtype == "BOS_H5SubSystemDataViewCard") //如果是Dataview就用cardid，否则用ID查找
            {
                strSql += " and FCARDID=@FCARDID ";
                strSql += " and FSCHEMAID=@FSCHEMAID ";
                parameters.Add(new SqlParam("@FCARDID", KDDbType.Int32, cardItem.StrParameter));
                parameters.Add(new SqlParam("@FSCHEMAID", KDDbType.String, cardItem.SchemaId));
            }
            return new Tuple<string, List<SqlParam>>(strSql.ToString(), parameters);
        }
        /// <summary>
        /// 获取 用户已有H5多维分析卡片列表 2013.12.20
        /// </summary>
        /// <param name="ctx">context</param>
        /// <param name="userId">用户id</param>
        /// <returns>个人栏位卡片列表</returns>
        public List<Html5CardInfo> GetUserHtml5LayoutCardList(Context ctx, long userId)
        {
            // Each result row is one card placed in one group of the user's layout. Group titles
            // and card names are left-joined in the user's locale, so missing translations produce
            // empty names rather than dropped cards.
            string strSql = @"SELECT T.FLAYOUTTYPE, T.FLAYOUTNO, GP.FENTRYID FGROUPID,DT.FDETAILID FCARID ,DT.FCARDTYPE, DT.FPARAMETER FCARITEMIDS
                        ,GPL.FTITLE GROUPNAME,dtL.FCARDNAME
                        FROM  T_BAS_H5USERLAYOUT  T
                        INNER JOIN T_BAS_BUSINESSGROUP GP ON GP.FID =  T.FID
                        INNER JOIN T_BAS_CARDDETAIL DT ON DT.FENTRYID = GP.FENTRYID
                        LEFT JOIN  T_BAS_CARDDETAIL_L DTL ON DTL.FDETAILID = DT.FDETAILID AND  DTL.FLOCALEID=@FLOCALEID 
                        LEFT JOIN  T_BAS_BUSINESSGROUP_L GPL ON GPL.FENTRYID = GP.FENTRYID AND  GPL.FLOCALEID=@FLOCALEID 
                        WHERE T.FUSERID =@FUSERID
                        ";
            // Locale 2052 is the fallback when the context has no user locale.
            int localeId = 2052;
            if (ctx.UserLocale != null)
            {
                localeId = ctx.UserLocale.LCID;
            }
            List<SqlParam> paramters = new List<SqlParam>();
            paramters.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, localeId));
            paramters.Add(new SqlParam("@FUSERID", KDDbType.Int64, userId));

            List<Html5CardInfo> rstList = new List<Html5CardInfo>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSql, paramters))
            {
                while (reader.Read())
                {
                    // Carid is read by ordinal 3, which is the FDETAILID column aliased FCARID, so
                    // reordering the SELECT list would change which value is read.
                    rstList.Add(
                        new Html5CardInfo()
                        {
                            LayoutType = reader["FLAYOUTTYPE"].ToString(),
                            LayoutNo = reader["FLAYOUTNO"].ToString(),
                            Groupid = reader["FGROUPID"].ToString(),
                            Carid = reader.GetInt32(3),
                            Cardtype = reader["FCARDTYPE"].ToString(),
                            StrParameter = reader["FCARITEMIDS"].ToString(),
                            GroupName = reader["GROUPNAME"].ToString(),
                            CardName = reader["FCARDNAME"].ToString()

                        }
                        );
                }
            }
            return rstList;
        }

        /// <summary>
        /// 获取 用户已有标准应用顶部菜单栏位卡片列表
        /// </summary>
        /// <param name="ctx">context</param>
        /// <param name="userId">用户id</param>
        /// <returns>用户标准应用顶部菜单栏位卡片列表</returns>
        public List<Html5CardInfo> GetUserHtml5StdAppList(Context ctx, long userId, string nodeid)
        {
            // Rows belonging to the user and shared rows with FUSERID -1 are both returned,
            // ordered by FSEQ, for the given top-menu node.
            string strSql =
                @"SELECT T.FLAYOUTTYPE FTYPE, T.FLAYOUTNO FNO, GP.FENTRYID FGROUPID,GPL.FTITLE FGROUPNAME,GP.GROUPFORMID FORMID FROM T_BAS_STDAPPMENULAYOUT T
            INNER JOIN T_BAS_STDAPPMENUGROUP GP ON GP.FID=T.FID
            LEFT JOIN  T_BAS_STDAPPMENUGROUP_L GPL ON GPL.FENTRYID=GP.FENTRYID AND  GPL.FLOCALEID=@FLOCALEID
            WHERE (T.FUSERID=@FUSERID OR T.FUSERID=-1) AND T.FNODEID=@FNODEID ORDER BY FSEQ ASC";
            // As in the layout query, the locale falls back to 2052 when the context has none.
            int localeId = 2052;
            if (ctx.UserLocale != null)
            {
                localeId = ctx.UserLocale.LCID;
            }
            List<SqlParam> paramters = new List<SqlParam>();
            paramters.Add(new SqlParam("@FLOCALEID", KDDbType.Int32, localeId));
            paramters.Add(new SqlParam("@FUSERID", KDDbType.Int64, userId));
            paramters.Add(new SqlParam("@FNODEID", KDDbType.String, nodeid));
            List<Html5CardInfo> rstList = new List<Html5CardInfo>();
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, strSql, paramters))
            {
                while (reader.Read())
                {
                    rstList.Add(
                        new Html5CardInfo()
                        {
                            LayoutType = reader["FTYPE"] == null ? string.Empty : reader["FTYPE"].ToString(),
                            LayoutNo = reader["FNO"] == null ? string.Empty : reader["FNO"].ToString(),
                            Groupid = reader["FGROUPID"] == null ? string.Empty : reader["FGROUPID"].ToString(),
                            GroupName = reader["FGROUPNAME"] == null ? string.Empty : reader["FGROUPNAME"].ToString(),
                            GroupFormId = reader["FORMID"] == null ? string.Empty : reader["FORMID"].ToString()
                        }
                        );
                }

            }
            return rstList;
        }

        /// <summary>
        /// 获取标准应用名称 
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public string GetStdAppMenuName(Context ctx, string nodeId)
        {
            // Because the locale condition sits in the WHERE clause, a subsystem without a name in
            // the user's locale returns no row.
            string sql = @"SELECT L.FNAME FROM T_META_SUBSYSTEM S LEFT JOIN T_META_SUBSYSTEM_L L ON S.FID=L.FID where S.FID=@FID AND L.FLOCALEID=@FLOCALEID";
            SqlParam[] param = new SqlParam[]
            {
                new SqlParam("@FID",KDDbType.String, nodeId),
                new SqlParam("@FLOCALEID",KDDbType.Int32, ctx.UserLocale.LCID)
            };

            return DBUtils.ExecuteScalar<string>(ctx, sql, string.Empty, param);
        }
        /// <summary>
        /// 当前根据顶部菜单是否使用标准应用  
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public bool CheckIsUseStdApp(Context ctx, string nodeId)
        {
            // The count covers every user's layout rows for the node, so one configured row from
            // any user makes this return true.
            string sql = @"SELECT COUNT(*) CNUM FROM T_BAS_STDAPPMENULAYOUT WHERE FNODEID=@FNODEID";
            SqlParam[] param = new SqlParam[]
            {
                new SqlParam("@FNODEID",KDDbType.String, nodeId)
            };

            // Any count above zero means the node uses a standard app.
            int count = DBUtils.ExecuteScalar<int>(ctx, sql, 0, param);
            if (count > 0)
            {
                return true;
            }
            return false;
        }
		/// <summary>
        /// 最近1天内登录的用户id，以及更早登录、UserId大于或不大于maxUserId的用户id
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userParameters">用户设置的一些参数</param>
        /// <returns></returns>
        public DataSet GetHtml5UserList(Context ctx, Dictionary<string, object> userParameters)
        {
            int maxUserId = 0;
            try
            {
                // A missing key, a null value or non-numeric text all leave maxUserId at 0, so the
                // second query then takes every older user and the third only those with id 0 or
                // below.
                maxUserId = int.Parse(userParameters["Html5HasCardCacheDataMaxUserId"].ToString());
            }
            catch (Exception) { maxUserId = 0; }

            DataSet userLoginLogSet = new DataSet();
            List<string> sqls = new List<string>();

            StringBuilder strSql = new StringBuilder();
            // The three names label the result tables in query order: recent users, older users
            // above maxUserId, and older users at or below it.
            string[] tableNames = new string[] { "table1", "table2", "table3" };


            DateTime DateUser = DateTime.Now;
            DateTime minusDay = DateUser.AddDays(-1);
            // Only the date part of yesterday is kept, so the cutoff is yesterday's midnight. A
            // run late in the day therefore counts logins from almost the last 48 hours as recent.
            string strMinusDay = minusDay.ToString("yyyy-MM-dd");

            // Users qualify only if they have an HTML5 layout row, exist in the user table, and
            // have at least one login record. Their latest login time is taken as the maximum over
            // all logins.
            string selectLayoutUsers = @" select A.FUSERID from T_BAS_H5USERLAYOUT A inner join  T_SEC_USER  U ON A.FUSERID=U.FUSERID
                                inner join (select FUSERID,max(FLOGINTIME) as FLOGINTIME from T_BAS_USERLOGINSTATISTICS  group by FUSERID ) as hotU on A.FUSERID=hotU.FUSERID ";
            strSql.Clear();
            strSql.AppendFormat(selectLayoutUsers);
            // The shared conditions exclude user 0, layout type 1 and users with forbid status
            // 'B'. This first set holds users whose latest login is on or after the cutoff, most
            // recent first.
            strSql.Append(" where A.FUSERID!=0 AND A.FLAYOUTTYPE!=1 AND U.FFORBIDSTATUS!='B' AND hotU.FLOGINTIME>= {ts'" + strMinusDay + "'} ");
            strSql.Append(" order by hotU.FLOGINTIME desc ; ");
            sqls.Add(strSql.ToString());

            strSql.Clear();
            strSql.Append(selectLayoutUsers);
            // The second set holds users whose latest login is before the cutoff and whose id is
            // above maxUserId.
            strSql.Append(" where A.FUSERID!=0 AND A.FLAYOUTTYPE!=1 AND U.FFORBIDSTATUS!='B' AND A.FUSERID>" + maxUserId + " AND hotU.FLOGINTIME< {ts'" + strMinusDay + "'} ");
            strSql.Append(" order by hotU.FLOGINTIME desc ; ");
            sqls.Add(strSql.ToString());

            strSql.Clear();
            strSql.Append(selectLayoutUsers);
            // The third set holds the remaining older users, with id at or below maxUserId.
            // Together with the first two sets it covers every qualifying user exactly once by
            // login time and id.
            strSql.Append(" where A.FUSERID!=0 AND A.FLAYOUTTYPE!=1 AND U.FFORBIDSTATUS!='B' AND A.FUSERID<=" + maxUserId + " AND hotU.FLOGINTIME< {ts'" + strMinusDay + "'} ");
            strSql.Append(" order by hotU.FLOGINTIME desc ; ");
            sqls.Add(strSql.ToString());

            // All three statements run in one call and fill a DataSet whose tables are named in
            // the same order.
            userLoginLogSet = DBUtils.ExecuteDataSet(ctx, sqls, tableNames);
            return userLoginLogSet;
        }
    }
}

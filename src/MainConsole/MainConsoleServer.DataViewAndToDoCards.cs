/*
 * Reads and writes console card settings for H5 pages: data-view cards under a layout setting,
 * to-do cards per subsystem node and user, and the parameter text of layout cards. To-do cards
 * share one table, T_BAS_STDAPPTODOLISTCARD, in which FUSERID -1 rows form the shared default
 * scheme, other FUSERID values hold per-user rows, and FISNEWSTDCARD separates old-style rows
 * ('0') from new-template rows ('1'). GeneratePersonalToDoListSolution builds a user's
 * new-template rows per node from the default and old personal rows. GetNewStdDatViewCards reads
 * only enabled new-template rows, and StdConsoleAddCardFromList adds or re-enables one card. Every
 * method works through the caller's Context for database access, user id and locale, and keeps no
 * state between calls.
 */
using Kingdee.BOS.Contracts;
using Kingdee.BOS.JSON;
using Kingdee.BOS.App.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.BusinessEntity.MainConsole;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.MainConsole
{
    public partial class MainConsoleServer : IMainConsoleServer
    {
        /// <summary>
        /// Looks up one console detail function by its id, using the name text in the caller's
        /// locale, and returns it as a JSON array holding a single object.
        /// </summary>
        public JSONArray GetConsoleFunInfoByDetailFuncId(Context ctx, string detailFunId)
        {
            JSONArray ja = new JSONArray();
            // One object serves every row read. If several rows match, later rows overwrite the
            // same keys. If no row matches, the array still holds this one empty object.
            JSONObject jo = new JSONObject();

            // The FLOCALEID filter sits in the WHERE clause, so a detail with no name row in the
            // user's locale returns no row at all, even with the LEFT JOIN.
            var sql = @"SELECT tm.FOBJECTID,tm.FCUSTOMPARAMS,tl.FNAME,tp.FMODELTYPEID,tm.FTYPE,tm.FPERMISSIONITEMID,tm.FPARAM from T_META_CONSOLEDETAIL tm Left join T_META_CONSOLEDETAIL_L tl on tm.FDETAILFUNCID=tl.FDETAILFUNCID  left join T_META_OBJECTTYPE tp on tp.FID=tm.FOBJECTID where tm.FDetailFuncId=@FDetailFuncId AND FLOCALEID=@FLOCALEID";
            List<SqlParam> paramsList = new List<SqlParam>() { new SqlParam("@FDetailFuncId", KDDbType.String, detailFunId), new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID) };
            using (var dataReader = DBUtils.ExecuteReader(ctx, sql, paramsList))
            {
                while (dataReader.Read())
                {
                    // Each column is converted with ToString before it is stored, so every value
                    // in the JSON object is a string. The form type id is stored as well as the
                    // model type id that comes from the object-type join.
                    jo.Put("formid", dataReader["FOBJECTID"].ToString());
                    jo.Put("name", dataReader["FNAME"].ToString());
                    jo.Put("modeltype", dataReader["FMODELTYPEID"].ToString());
                    jo.Put("showformtype", dataReader["FTYPE"].ToString());
                    jo.Put("permissionitemid", dataReader["FPERMISSIONITEMID"].ToString());
                    jo.Put("customparams", dataReader["FCUSTOMPARAMS"].ToString());
                    jo.Put("param", dataReader["FPARAM"].ToString());
                }
            }
            // The array is built here only after the reader is disposed, and it always has exactly
            // one element, filled or not.
            ja.Add(jo);
            return ja;
        }


        /// <summary>
        /// 获取动态表单视图(H5页面)的卡片样式配置
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="pkValue"></param>
        /// <param name="cardid"></param>
        /// <returns></returns>
        public H5SmartDataViewCards GetH5SmartDataViewCards(Context ctx, long pkValue, long cardid)
        {
            // The result starts with an empty card list, so a caller gets an empty list rather
            // than null when nothing matches.
            H5SmartDataViewCards result = new H5SmartDataViewCards();
            result.FilterCardsInfo = new List<FilterCardInfo>();
            FilterCardInfo card;
            // The locale conditions on tfl and tel are in the WHERE clause, so entries that lack a
            // localized filter-scheme description or detail title are dropped, as with inner
            // joins. The CARDNAME subquery depends only on @FCARDID, so it gives the same value on
            // every row.
            string sql = @"SELECT (SELECT top 1 tll.FNAME from T_BAS_H5LAYOUTCARDINFO tif left join T_BAS_H5LAYOUTCARDINFO_L tll on tif.FID=tll.FID where tll.FID=@FCARDID AND tll.FLOCALEID=@FLOCALEID) as CARDNAME,
                            te.FEntryID, te.FSEQ,te.FFILTERFORMID,te.FFILTERFORMNAME,te.FBASFILTERSCHEMA,tfl.FDESCRIPTION,tel.FDETAILTITLE,te.FDETAILFUNCID,te.FPERMISSIONITEMID,te.FCUSTOMPARAMS,te.FPLMREALFORMID,te.FSUMTYPE
                            from T_BAS_DCSETTING td 
                            left join T_BAS_DCSETTINGENTITY te on td.fid=te.fid
                            left join T_BAS_FILTERSCHEME_L tfl on te.FBASFILTERSCHEMA=tfl.FSCHEMEID
                            left join T_BAS_DCSETTINGENTITY_L tel on tel.FEntryID=te.FEntryID
                            where tfl.FLOCALEID=@FLOCALEID and td.fid=@FID and tel.FLOCALEID=@FLOCALEID ORDER BY te.FSEQ ASC";
            var paramsList = new List<SqlParam>() { new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID) , new SqlParam("@FCARDID", KDDbType.Int64, cardid), new SqlParam("@FID", KDDbType.Int64, pkValue) };
            using (var datas = DBUtils.ExecuteReader(ctx, sql, paramsList))
            {
                while (datas.Read())
                {
                    card = new FilterCardInfo();
                    // Each value is read back through ToString and then parsed, so the column may
                    // come back as any numeric type.
                    card.FEntiryID = datas["FEntryID"] != null ? Convert.ToInt64(datas["FEntryID"].ToString()) : 0;
                    // Title is set again on each row, but the subquery makes it the same each
                    // time. If no entry row survives the filters, Title keeps its default value.
                    result.Title = datas["CARDNAME"] != null ? datas["CARDNAME"].ToString() : string.Empty;
                    card.Seq = datas["FSEQ"] != null ? Convert.ToInt32(datas["FSEQ"].ToString()) : 0;
                    card.PLMRealFormID = datas["FPLMREALFORMID"] != null ? datas["FPLMREALFORMID"].ToString() : string.Empty;
                    // A non-blank PLM real form id wins over the filter form id as FormID. For
                    // example, FPLMREALFORMID "X" with FFILTERFORMID "Y" gives FormID "X", while a
                    // blank PLM id gives "Y".
                    if (!string.IsNullOrWhiteSpace(card.PLMRealFormID))
                    {
                        // Both FormID and PLMRealFormID get the same column value again, so they
                        // are equal on this branch.
                        card.FormID = card.PLMRealFormID = datas["FPLMREALFORMID"] != null ? datas["FPLMREALFORMID"].ToString() : string.Empty;
                    }
                    else
                    {
                        card.FormID = datas["FFILTERFORMID"] != null ? datas["FFILTERFORMID"].ToString() : string.Empty; 
                    }
                    card.FormName = datas["FFILTERFORMNAME"] != null ? datas["FFILTERFORMNAME"].ToString() : string.Empty;
                    card.FilterSchemaID = datas["FBASFILTERSCHEMA"] != null ? datas["FBASFILTERSCHEMA"].ToString() : string.Empty;
                    card.FilterSchemaName = datas["FDESCRIPTION"] != null ? datas["FDESCRIPTION"].ToString() : string.Empty;
                    card.DetailTitle = datas["FDETAILTITLE"] != null ? datas["FDETAILTITLE"].ToString() : string.Empty;
                    card.FormDetailFuncId = datas["FDETAILFUNCID"] != null ? datas["FDETAILFUNCID"].ToString() : string.Empty;
                    card.PermissionItemID = datas["FPERMISSIONITEMID"] != null ? datas["FPERMISSIONITEMID"].ToString() : string.Empty;
                    card.Customparams = datas["FCUSTOMPARAMS"] != null ? datas["FCUSTOMPARAMS"].ToString() : string.Empty;
                    string sumType = datas["FSUMTYPE"] != null ? datas["FSUMTYPE"].ToString() : string.Empty;
                    // SumType is false only when FSUMTYPE equals "1", ignoring case. Any other
                    // value, including an empty one, gives true.
                    card.SumType = StringUtils.EqualsIgnoreCase(sumType, "1") ? false : true;

                    result.FilterCardsInfo.Add(card);
                }
            }
            return result;
        }
        /// <summary>
        /// 获取新表单模板的卡片卡片样式下配置
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="toDoListInfo"></param>
        /// <param name="appMenuId"></param>
        /// <returns></returns>
        public H5SmartDataViewCards GetNewStdDatViewCards(Context ctx, List<H5ToDoListInfo> toDoListInfo, string appMenuId)
        {
            H5SmartDataViewCards result = new H5SmartDataViewCards();
            result.FilterCardsInfo = new List<FilterCardInfo>();
            FilterCardInfo card;
            // FORMNAME comes from the console detail name when FDETAILFUNCID has more than one
            // character, and otherwise from the localized name of the filter form object. Only
            // rows with FCARDSTATUS '1' and FISNEWSTDCARD '1' that belong to the current user are
            // returned.
            string sql = @"select tl.FDESCRIPTION,ts.FID,ts.FPERMISSIONITEMID,ts.FFilterSchemaId,ts.FFILTERFORMID,ts.FDETAILFUNCID,ts.FCUSTOMPARAMS,ts.FCOLOR,ts.FSEQ,
                        (CASE WHEN (ts.FDETAILFUNCID IS NOT NULL AND LEN(ts.FDETAILFUNCID) > 1) then (select FNAME from T_META_CONSOLEDETAIL_L where FDETAILFUNCID=ts.FDETAILFUNCID and FLOCALEID=@FLOCALEID)
                        ELSE (SELECT FNAME FROM T_META_OBJECTTYPE_L WHERE FID=ts.FFILTERFORMID AND FLOCALEID=@FLOCALEID) END) as FORMNAME
                        from T_BAS_STDAPPTODOLISTCARD ts left join T_BAS_FILTERSCHEME_L tl ON ts.FFilterSchemaId=tl.FSCHEMEID 
                        where ts.FNODEID=@FNODEID and ts.FUSERID=@FUSERID and tl.FLOCALEID=@FLOCALEID AND ts.FCARDSTATUS='1' AND ts.FISNEWSTDCARD='1' ORDER BY ts.FSEQ";
            // @FLOCALEID appears three times in the SQL but is bound once by name. @FNODEID takes
            // the appMenuId argument.
            var paramsList = new List<SqlParam>() { new SqlParam("@FLOCALEID", KDDbType.Int32, ctx.UserLocale.LCID), new SqlParam("@FNODEID", KDDbType.String, appMenuId), new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId) };
            using (var datas = DBUtils.ExecuteReader(ctx, sql, paramsList))
            {
                while (datas.Read())
                {
                    card = new FilterCardInfo();
                    // StdFID holds the row's FID key as a string. StdConsoleAddCardFromList takes
                    // this same kind of id as oldCardId.
                    card.StdFID = datas["FID"] != null ? datas["FID"].ToString() : "";
                    card.Seq= datas["FSEQ"] != null ? Convert.ToInt32(datas["FSEQ"].ToString()) : 0; 
                    card.FormID = datas["FFILTERFORMID"] != null ? datas["FFILTERFORMID"].ToString() : string.Empty;
                    card.FormName = datas["FORMNAME"] != null ? datas["FORMNAME"].ToString() : string.Empty;
                    card.FilterSchemaID = datas["FFilterSchemaId"] != null ? datas["FFilterSchemaId"].ToString() : string.Empty;
                    card.FilterSchemaName = datas["FDESCRIPTION"] != null ? datas["FDESCRIPTION"].ToString() : string.Empty;
                    card.FormDetailFuncId = datas["FDETAILFUNCID"] != null ? datas["FDETAILFUNCID"].ToString() : string.Empty;
                    card.PermissionItemID = datas["FPERMISSIONITEMID"] != null ? datas["FPERMISSIONITEMID"].ToString() : string.Empty;
                    card.Customparams = datas["FCUSTOMPARAMS"] != null ? datas["FCUSTOMPARAMS"].ToString() : string.Empty;
                    card.Color = datas["FCOLOR"] != null ? datas["FCOLOR"].ToString() : string.Empty;

                    result.FilterCardsInfo.Add(card);
                }
            }
            return result;
        }
        /// <summary>
        /// 获取默认的待办的卡片样式下配置
        /// </summary>
        public List<H5ToDoListInfo> GetH5ToDoList(Context ctx, string nodeId)
        {
            // Counts the user's old-style rows ('0') on this node. A count of zero means the
            // shared default rows are shown instead.
            string sqlPrefix = "SELECT COUNT(*) FROM T_BAS_STDAPPTODOLISTCARD WHERE FNODEID=@FNODEID AND FUSERID=@FUSERID AND FISNEWSTDCARD='0'";

            SqlParam[] paramsList = new SqlParam[2]
            {
                   new SqlParam("@FNODEID",KDDbType.String,nodeId),
                    new SqlParam("@FUSERID",KDDbType.Int64,ctx.UserId)
        };

            //获取当前用户是否有个人化的方案
            int personalizeSchemeCount = DBUtils.ExecuteScalar(ctx, sqlPrefix, 0, paramsList);

            // Either branch fills this list. An empty list means neither the user nor the default
            // scheme has old-style rows on the node.
            List<H5ToDoListInfo> toDolist = new List<H5ToDoListInfo>();
            string sql = string.Empty;
 
            if (personalizeSchemeCount <= 0)
            {
                // Default scheme: rows whose FUSERID is -1, so each returned item has UserId -1.
                sql = "SELECT FID,FCARDTYPE,FPARAMETER,FSEQ,FUSERID FROM T_BAS_STDAPPTODOLISTCARD WHERE FNODEID=@Fsubsystemid and FUSERID=-1 AND FISNEWSTDCARD='0' ORDER BY FSEQ";
                var paramsList2 = new List<SqlParam>() { new SqlParam("@Fsubsystemid", KDDbType.String, nodeId) };
                using (var datas = DBUtils.ExecuteReader(ctx, sql, paramsList2))
                {
                    while (datas.Read())
                    {
                        toDolist.Add(new H5ToDoListInfo()
                        {
                            ID = datas["FID"] == null ? string.Empty : datas["FID"].ToString(),
                            CardType = datas["FCARDTYPE"] == null ? string.Empty : datas["FCARDTYPE"].ToString(),
                            Parameters = datas["FPARAMETER"] == null ? string.Empty : datas["FPARAMETER"].ToString(),
                            Seq = datas["FSEQ"] == null ? 0 : int.Parse(datas["FSEQ"].ToString()),
                            UserId = datas["FUSERID"] == null ? 0 : int.Parse(datas["FUSERID"].ToString())

                        });
                    }
                }
            }
            else
            {
                // Personal scheme: the query also reads FQUICKVIEWID and FFILTERSCHEMAID so that
                // Parameters can be built when FPARAMETER is empty.
                sql = "SELECT FID,FCARDTYPE,FPARAMETER,FSEQ,FUSERID,FQUICKVIEWID,FFILTERSCHEMAID FROM T_BAS_STDAPPTODOLISTCARD WHERE FNODEID=@Fsubsystemid and FUSERID=@FUSERID AND FISNEWSTDCARD='0' ORDER BY FSEQ";
                var paramsList2 = new List<SqlParam>() {
                new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId),
                new SqlParam("@Fsubsystemid", KDDbType.String, nodeId)
            };
                using (var datas = DBUtils.ExecuteReader(ctx, sql, paramsList2))
                {
                    while (datas.Read())
                    {
                        toDolist.Add(new H5ToDoListInfo()
                        {
                            ID = datas["FID"] == null ? string.Empty : datas["FID"].ToString(),
                            CardType = datas["FCARDTYPE"] == null ? string.Empty : datas["FCARDTYPE"].ToString(),
                            Parameters = datas["FPARAMETER"] == null || datas["FPARAMETER"] is DBNull || string.IsNullOrWhiteSpace(datas["FPARAMETER"].ToString())
                            ? (datas["FQUICKVIEWID"] == null && datas["FFILTERSCHEMAID"] == null ? string.Empty : string.Format("{0},{1}", datas["FQUICKVIEWID"].ToString(), datas["FFILTERSCHEMAID"]))
                            : datas["FPARAMETER"].ToString(),
                            Seq = datas["FSEQ"] == null ? 0 : int.Parse(datas["FSEQ"].ToString()),
                            UserId = datas["FUSERID"] == null ? 0 : int.Parse(datas["FUSERID"].ToString())
                        });
                    }
                }
            }
            return toDolist;
        }
        /// <summary>
        /// 生成指定用户的默认的待办的卡片配置
        /// </summary>
        /// <param name="ctx"></param>
        public void GeneratePersonalToDoListSolution(Context ctx)
        {
            //子系统id:21-生产制造,23-质量管理,5-供应链,400009-计划管理, QM-品牌管理, 20-主控台
            List<string> nodeList = new List<string> { "20", "21", "23", "5", "QM" };
            // Each node is handled on its own. A node where the user already has new-template rows
            // is skipped inside the call, so running this again adds no duplicates for that node.
            foreach (var node in nodeList)
            {
                // Only the five ids in the list are processed. The 400009 id named in the comment
                // above is not in the list.
                GeneratePersonalToDoListSolutionByNode(ctx, node);
            }
        }
        /// <summary>
        /// 生成指定节点下的指定用户的默认的待办的卡片配置
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="nodeId"></param>
        private void GeneratePersonalToDoListSolutionByNode(Context ctx, string nodeId)
        {
            // Counts the user's new-template rows ('1') on this node. Any such row means the node
            // has already been generated.
            string sqlPrefix = "SELECT COUNT(*) FROM T_BAS_STDAPPTODOLISTCARD WHERE FNODEID=@FNODEID AND FUSERID=@FUSERID AND FISNEWSTDCARD='1'";
            SqlParam[] paramsList = new SqlParam[2]
            {
                   new SqlParam("@FNODEID",KDDbType.String,nodeId),
                   new SqlParam("@FUSERID",KDDbType.Int64,ctx.UserId)
            };
            //获取当前用户是否有个人化的新表单模板的方案, 如果有则不需要再生成对应的方案
            int personalizeStdSchemeCount = DBUtils.ExecuteScalar(ctx, sqlPrefix, 0, paramsList);

            // This early return makes generation a one-time step for each user and node.
            if (personalizeStdSchemeCount > 0)
            {
                //个人化新表单模板大于零, 表示已经存在对应的主控台方案, 则不需要继续生成
                return;
            }

            //获取当前用户是否有个人化的方案, 如果有, 则需要先生成个人化新表单的主控台方案
            sqlPrefix = "SELECT COUNT(*) FROM T_BAS_STDAPPTODOLISTCARD WHERE FNODEID=@FNODEID AND FUSERID=@FUSERID AND FISNEWSTDCARD='0'";
            // The parameter array is rebuilt with the same values, because the second count query
            // uses the same names.
            paramsList = new SqlParam[2]
            {
                   new SqlParam("@FNODEID",KDDbType.String,nodeId),
                    new SqlParam("@FUSERID",KDDbType.Int64,ctx.UserId)
            };
            // A count of 0 here means the user never customized the old-style cards on this node.
            int personalizeSchemeCount = DBUtils.ExecuteScalar(ctx, sqlPrefix, 0, paramsList);

            // The two branches set the flags differently. With no old personal rows, the defaults
            // are copied and keep their own status. With old personal rows, the defaults are
            // copied as status '0' first, and then the personal rows are copied as status '1'.
            if (personalizeSchemeCount <= 0)
            {
                //没有老表单的个人化方案, 则使用管理员方案生成给当前个人的主控台方案
                GeneratePersonalToDoListSolutionCore(ctx, nodeId, false, false);
            }
            else
            {
                //有老表单的个人化方案, 则先拷贝管理员方案到个人化方案中, 然后再生成新表单的主控台方案 (因为新表单内升级是区别模板进行的, 很难区分清楚)
                GeneratePersonalToDoListSolutionCore(ctx, nodeId, false, true);
                // This call must run after the default copy. Both batches get new GUIDs, so the
                // node ends up with default cards and personal cards side by side, and each can be
                // enabled separately.
                GeneratePersonalToDoListSolutionCore(ctx, nodeId, true, true);
            }
        }

        /// <summary>
        /// 为传入的用户拷贝插入主控台配置
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="nodeId"></param>
        private void GeneratePersonalToDoListSolutionCore(Context ctx, string nodeId, bool isPersonSolution, bool isExistPersonalSolution)
        {
            // Copies one source scheme into new-template rows owned by ctx.UserId.
            // isPersonSolution picks the user's old-style rows instead of the shared defaults.
            // isExistPersonalSolution makes copied defaults start with status '0'.
            string sql = string.Empty;
            // Inserts are collected here and run in one batch after the reader closes, so nothing
            // is written to the table while its rows are still being read.
            List<SqlObject> sqlList = new List<SqlObject>();
            var cardinfo = new List<FilterCardInfo>();//用于查找样式的PK

            List<SqlParam> paramsList = new List<SqlParam>();
            FilterCardInfo card;
            string sqlPrefix = string.Empty;

            string isnewstd = string.Empty;
            //根据是否个人化查询不同的数据源生成个人化配置
            if (isPersonSolution)
            {
                // Personal source: the user's own old-style rows on the node.
                sqlPrefix = "SELECT FSEQ,FPERMISSIONITEMID,FQuickViewId,FFilterSchemaId,FFILTERFORMNAME,FFILTERFORMID,FDETAILFUNCID,FCUSTOMPARAMS,FCOLOR,FCARDSTATUS FROM T_BAS_STDAPPTODOLISTCARD \r\n                            WHERE FNODEID=@Fsubsystemid and FUSERID=@FUSERID AND FISNEWSTDCARD='0' ORDER BY FSEQ";
                paramsList.Add(new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId));
            }
            else
            {
                // Default source: FUSERID -1 rows marked either '0' or '2'. Both become
                // new-template rows for the user.
                sqlPrefix = "SELECT FSEQ,FPERMISSIONITEMID,FQuickViewId,FFilterSchemaId,FFILTERFORMNAME,FFILTERFORMID,FDETAILFUNCID,FCUSTOMPARAMS,FCOLOR,FCARDSTATUS FROM T_BAS_STDAPPTODOLISTCARD \r\n                            WHERE FNODEID=@Fsubsystemid and FUSERID=-1 AND (FISNEWSTDCARD='0' OR FISNEWSTDCARD='2') ORDER BY FSEQ";
            }

            // @Fsubsystemid is added on both paths. @FUSERID is added only on the personal path,
            // because only that query uses it.
            paramsList.Add(new SqlParam("@Fsubsystemid", KDDbType.String, nodeId));

            using (var datas = DBUtils.ExecuteReader(ctx, sqlPrefix, paramsList))
            {
                while (datas.Read())
                {
                    card = new FilterCardInfo();
                    card.Seq = datas["FSEQ"] != null ? Convert.ToInt32(datas["FSEQ"].ToString()) : 0;
                    card.FormID = datas["FFILTERFORMID"] != null ? datas["FFILTERFORMID"].ToString() : string.Empty;
                    card.FormName = datas["FFILTERFORMNAME"] != null ? datas["FFILTERFORMNAME"].ToString() : string.Empty;
                    card.FilterSchemaID = datas["FFilterSchemaId"] != null ? datas["FFilterSchemaId"].ToString() : string.Empty;
                    // QuickViewId is parsed as Int32 and later written back with the Int32 type.
                    card.QuickViewId = datas["FQuickViewId"] != null ? Convert.ToInt32(datas["FQuickViewId"].ToString()) : 0;
                    card.FormDetailFuncId = datas["FDETAILFUNCID"] != null ? datas["FDETAILFUNCID"].ToString() : string.Empty;
                    card.PermissionItemID = datas["FPERMISSIONITEMID"] != null ? datas["FPERMISSIONITEMID"].ToString() : string.Empty;
                    card.Customparams = datas["FCUSTOMPARAMS"] != null ? datas["FCUSTOMPARAMS"].ToString() : string.Empty;
                    card.Color = datas["FCOLOR"] != null ? datas["FCOLOR"].ToString() : string.Empty;

                    // isnewstd is the value that goes into FCARDSTATUS. The FISNEWSTDCARD column
                    // is always written as the literal '1' in the INSERT below.
                    if (isPersonSolution)
                    {
                        isnewstd = "1";
                    }
                    else
                    {
                        // For a default row, the row's own FCARDSTATUS is kept only when the user
                        // has no old personal scheme. Otherwise the status is forced to '0', so
                        // for example a default card with status '1' is copied as '0'.
                        isnewstd = isExistPersonalSolution ? "0" : (datas["FCARDSTATUS"] != null ? datas["FCARDSTATUS"].ToString() : string.Empty);
                    }

                    cardinfo.Add(card);
                    
                    // Each copied row gets a fresh GUID as its FID, so the copies never clash with
                    // the source rows' keys.
                    string guid = Guid.NewGuid().ToString(); ;
                    // The card type is fixed and FPARAMETER is set empty, so Parameters for these
                    // rows must later come from the other stored columns. FCREATEDATE is set by
                    // the database's NOW().
                    sql = @"INSERT INTO T_BAS_STDAPPTODOLISTCARD
                                                       (FID
                                                       ,FNODEID
                                                       ,FCARDTYPE
                                                       ,FPARAMETER
                                                       ,FSEQ
                                                       ,FUSERID
                                                       ,FPERMISSIONITEMID
                                                       ,FQuickViewId
                                                       ,FFilterSchemaId
                                                       ,FFILTERFORMNAME
                                                       ,FFILTERFORMID
                                                       ,FDETAILFUNCID
                                                       ,FCUSTOMPARAMS
                                                       ,FCOLOR
                                                       ,FCREATEDATE
                                                       ,FCARDSTATUS
                                                       ,FISNEWSTDCARD)
                                                        VALUES(@FID,@FNODEID,@FCARDTYPE,@FPARAMETER,@FSEQ,@FUSERID,@FPERMISSIONITEMID,@FQuickViewId,@FFilterSchemaId,@FFILTERFORMNAME,@FFILTERFORMID,@FDETAILFUNCID,@FCUSTOMPARAMS,@FCOLOR,NOW(),@FCARDSTATUS,'1')";
                    var insertParams = new List<SqlParam>() {
                        new SqlParam("@FID", KDDbType.String, guid),
                        new SqlParam("@FNODEID", KDDbType.String, nodeId),
                        new SqlParam("@FCARDTYPE", KDDbType.String, "BOS_H5SubSystemDataViewCard"),
                        new SqlParam("@FPARAMETER", KDDbType.String, string.Empty),
                        new SqlParam("@FSEQ", KDDbType.Int32, card.Seq),
                        new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId),
                        new SqlParam("@FPERMISSIONITEMID", KDDbType.String, card.PermissionItemID),
                        new SqlParam("@FQuickViewId", KDDbType.Int32, card.QuickViewId),
                        new SqlParam("@FFilterSchemaId", KDDbType.String, card.FilterSchemaID),
                        new SqlParam("@FFILTERFORMNAME", KDDbType.String, card.FormName),
                        new SqlParam("@FFILTERFORMID", KDDbType.String, card.FormID),
                        new SqlParam("@FDETAILFUNCID", KDDbType.String, card.FormDetailFuncId),
                        new SqlParam("@FCUSTOMPARAMS", KDDbType.String, card.Customparams),
                        new SqlParam("@FCOLOR", KDDbType.String, card.Color),
                        new SqlParam("@FCARDSTATUS", KDDbType.String, isnewstd)
                    };
                    // Each row becomes its own SqlObject. If there are no source rows, the list
                    // stays empty.
                    sqlList.Add(new SqlObject(sql, insertParams));
                }
            }

            // ExecuteBatch is skipped when there is nothing to insert.
            if (sqlList.Count > 0)
            {
                DBUtils.ExecuteBatch(ctx, sqlList);
            }
        }
        /// <summary>
        /// 指定人员或管理员复制管理员的指定待办卡片
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="nodeId"></param>
        /// <param name="seq"></param>
        /// <returns></returns>
        public string StdConsoleAddCardFromList(Context ctx, string oldCardId, string nodeId, int seq)
        {
            // Returns the FID the card ends up with, whether it is the existing id or a new copy.
            // An empty string means the copy failed.
            string guid = string.Empty;

            //如果个人化方案中存在这条卡片, 这里需要过滤一下, 直接使用这条, 不要再插入了, 否则会重复多条
            string sqlPrefix = "SELECT COUNT(*) FROM T_BAS_STDAPPTODOLISTCARD WHERE FID=@FID AND FNODEID=@FNODEID AND FISNEWSTDCARD='1'";
            // The check matches the FID and the node together with FISNEWSTDCARD '1', but not the
            // user. So a new-template row with that id on the node is reused whatever user owns
            // it.
            var paramsList = new SqlParam[2] { new SqlParam("@FID", KDDbType.String, oldCardId), new SqlParam("@FNODEID", KDDbType.String, nodeId) };
            int checkCount = DBUtils.ExecuteScalar(ctx, sqlPrefix, 0, paramsList);

            if (checkCount > 0)
            {
                //2.2 更新状态为启用, 并且修改上次添加时候的序号
                string sqlUpdate = "UPDATE T_BAS_STDAPPTODOLISTCARD SET FCARDSTATUS='1',FISNEWSTDCARD='1',FSEQ=@FSEQ WHERE FID=@FID";
                // Re-enables the existing row and moves it to the requested position. The UPDATE
                // filters on FID only, and it also sets FISNEWSTDCARD to '1' again.
                DBUtils.Execute(ctx, sqlUpdate, new List<SqlParam>() { new SqlParam("@FID", KDDbType.String, oldCardId), new SqlParam("@FSEQ", KDDbType.Int32, seq) });
                guid = oldCardId;
            }
            else
            {
                //复制指定的待办卡片方案, 注意编码修改
                try
                {
                    guid = Guid.NewGuid().ToString();
                    // INSERT…SELECT copies the source row's columns, including FUSERID and
                    // FISNEWSTDCARD, and replaces only FID, FNODEID and FSEQ. If oldCardId matches
                    // no row, nothing is inserted, but the new GUID is still returned.
                    string cpsql = @"INSERT INTO T_BAS_STDAPPTODOLISTCARD(FID,FNODEID,FCARDTYPE,FSEQ,FUSERID,FPERMISSIONITEMID,FQuickViewId,FFilterSchemaId,FFILTERFORMNAME,
                                                FFILTERFORMID,FDETAILFUNCID,FCUSTOMPARAMS,FCOLOR,FISNEWSTDCARD) 
                                            SELECT @FNEWID,@FNODEID,FCARDTYPE,@FSEQ,FUSERID,FPERMISSIONITEMID,FQuickViewId,FFilterSchemaId,FFILTERFORMNAME,FFILTERFORMID,FDETAILFUNCID,FCUSTOMPARAMS,FCOLOR,FISNEWSTDCARD
                                            FROM T_BAS_STDAPPTODOLISTCARD WHERE FID=@FOLDID";
                    DBUtils.Execute(ctx, cpsql, new List<SqlParam>() {
                        new SqlParam("@FNEWID", KDDbType.String, guid),
                        new SqlParam("@FNODEID", KDDbType.String, nodeId),
                        new SqlParam("@FSEQ", KDDbType.String, seq.ToString()),
                        new SqlParam("@FOLDID", KDDbType.String, oldCardId)
                    });
                }
                catch (Exception exc)
                {
                    // A failed copy is logged and reported to the caller only as an empty id. The
                    // exception is not thrown again.
                    guid = string.Empty;
                    Logger.Error("BOS", "StdConsoleAddCardFromList", exc);
                }
            }

            return guid;
        }
        /// <summary>
        /// 更新布局卡片的顺序
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="pkValue"></param>
        /// <param name="para"></param>
        public void InsertOrUpdateLayOutCardInfo(Context ctx, long pkValue, string para)
        {
            // Replaces the whole FPARAMETER text of one layout card row. If no row has that FID,
            // nothing is written.
            string sql = "UPDATE T_BAS_H5LAYOUTCARDINFO set FPARAMETER=@FPARAMETER WHERE FID=@FID";
            DBUtils.Execute(ctx, sql, new List<SqlParam>() { new SqlParam("@FPARAMETER", KDDbType.String, para), new SqlParam("@FID", KDDbType.Int32, pkValue) });
        }
    }
}

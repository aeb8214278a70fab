/*
 * Stores help assistant documents and red-dot records into the database tables named by the
 * constants below. For each document, SaveHelpAssistantInfo finds an existing copy by its external
 * key (FYYID) and carries over that copy's forbid status. It then writes a fresh copy, with its
 * entries and details, under a newly allocated FID in one batch, and afterwards removes the old
 * copy's detail, entry and main rows. The Insert*Info builders only assemble SqlObject lists, and
 * InsertNewInfo gathers them and runs the batch. The write paths catch exceptions and log them
 * rather than rethrowing; the read-only lookups do not.
 */
using System;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity.HelpAssistant;
using Kingdee.BOS.Core;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;
using System.Collections.Generic;


namespace Kingdee.BOS.App.Core.CloudPlat
{
    public static class HelpAssistantHelper
    {
        /// <summary>
        /// Table names for the main row, its entries (linked by FID), the details of each entry
        /// (linked by FENTRYID) and the red-dot records. The first three names also serve as the
        /// sequence keys from which new ids are drawn.
        /// </summary>
        private const string BOS_HELPASSISTANTINFO = "T_BAS_HELPASSISTANTINFO";
        private const string BOS_HELPASSISTANTENTRY = "T_BAS_HELPASSISTANTENTRY";
        private const string BOS_HELPASSISTANTDETAIL = "T_BAS_HELPASSISTANTDETAIL";
        private const string BOS_HELPASSISTANTRED = "T_BAS_HELPASSISTANTRED";

        /// <summary>
        /// Each document gets its own lookups and its own insert and delete batches, so a logged
        /// insert failure on one document does not stop the next one from being saved.
        /// </summary>
        internal static void SaveHelpAssistantInfo(Context ctx, List<HelpAssistantantInfo> data)
        {

            if (data == null)
                return;
            foreach (HelpAssistantantInfo helpInfo in data)
            {

                // helpInfo.FID is the caller's key and is matched against the FYYID column, not
                // against the table's own FID.
                var fId = helpInfo.FID;
                // Example: if a row with FYYID 500 exists under FID 9001, tmpFId is 9001; with no
                // such row it is 0.
                var tmpFId = GetOldInfoPKID(ctx, fId);
                // With tmpFId 0 no row matches, so the status falls back to "A"; otherwise the old
                // copy's forbid status is kept for the new row.
                var status = GetOldInfoStatus(ctx, tmpFId);
                //执行新增操作
                InsertNewInfo(ctx, status, helpInfo);
                // The old copy is deleted only after a new copy has been stored, so a failed or
                // skipped insert keeps the earlier copy.
                if (tmpFId != 0 && HasNewInfo(ctx, fId, tmpFId))
                    DeleteOldInfo(ctx, tmpFId);

            }

        }
        /// <summary>
        /// 获取帮助中心红点信息
        /// </summary>
        internal static void GetNewHelperRed(Context ctx, List<NewHelperRedInfo> data)
        {
            // The name says get, but this writes: each record replaces the red-dot row that has
            // the same FID.
            if (data == null)
                return;

            foreach (var info in data)
            {
                InsertNewRedInfo(ctx, info);
            }
        }

        #region 获取状态
        /// <summary>
        /// 1、获取老数据的状态,成功返回字符串
        /// </summary>
        static string GetOldInfoStatus(Context ctx, long fid)
        {
            // Only the first row read is used; a missing row and a blank value both yield "A".
            string str = string.Empty;
            string sql = string.Format("SELECT FFORBIDSTATUS FROM  {0} WHERE FID={1} ", HelpAssistantHelper.BOS_HELPASSISTANTINFO, fid);
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, sql))
            {
                if (dr.Read())
                {
                    str = DBReaderUtils.GetString(dr, "FFORBIDSTATUS");
                }

            }
            if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(str)) str = "A";
            return str;
        }
        /// <summary>
        /// 是否已存在内码不同于老数据的新数据
        /// </summary>
        static bool HasNewInfo(Context ctx, long yyId, long oldFid)
        {
            // The new copy always gets a freshly allocated FID, so any row with the same FYYID but
            // a different FID shows that the insert was stored.
            string sql = string.Format("SELECT FID FROM  {0} WHERE FYYID=@FYYID AND FID<>@FID ", HelpAssistantHelper.BOS_HELPASSISTANTINFO);
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, sql, new SqlParam("@FYYID", KDDbType.Int64, yyId), new SqlParam("@FID", KDDbType.Int64, oldFid)))
            {
                return dr.Read();
            }
        }
        /// <summary>
        /// 获取老数据的内码,没有则返回0
        /// </summary>
        static long GetOldInfoPKID(Context ctx, long fid)
        {

            // FID is read as a string and parsed. No matching row, or a value that does not parse,
            // leaves 0, which the caller treats as no old copy. When several rows share the FYYID,
            // only the first one returned is used.
            long pkId = 0;
            string sql = string.Format("SELECT FID FROM  {0} WHERE FYYID={1} ", HelpAssistantHelper.BOS_HELPASSISTANTINFO, fid);
            using (IDataReader dr = DBUtils.ExecuteReader(ctx, sql))
            {
                if (dr.Read())
                {
                    long.TryParse(DBReaderUtils.GetString(dr, "FID"), out pkId);
                }

            }

            return pkId;
        }
        #endregion
        #region 老数据的删除

        static void DeleteOldInfo(Context ctx, long fid)
        {

            try
            {

                List<SqlObject> sql = new List<SqlObject>();
                //删除主表老数据
                string strSql00 = string.Format("DELETE  FROM {0} WHERE FID=@FID", BOS_HELPASSISTANTINFO);
                //删除附表老数据
                string strSql01 = string.Format("DELETE  FROM {0} WHERE FID=@FID", BOS_HELPASSISTANTENTRY);
                //删除详情老数据
                string strSql02 = string.Format("DELETE FROM {0} WHERE FENTRYID IN (SELECT FENTRYID FROM {1}  WHERE FID=@FID) ", BOS_HELPASSISTANTDETAIL, BOS_HELPASSISTANTENTRY);

                // One parameter object is shared by all three statements, since each filters on
                // the same old FID.
                SqlParam param = new SqlParam("@FID", KDDbType.Int64, fid);
                // Details are deleted first because their statement finds entry ids through the
                // entry table. Deleting the entries first would empty that subquery and leave the
                // details behind. The main row goes last.
                SqlObject sop02 = new SqlObject(strSql02, param);
                sql.Add(sop02);
                SqlObject sop01 = new SqlObject(strSql01, param);
                sql.Add(sop01);
                SqlObject sop00 = new SqlObject(strSql00, param);
                sql.Add(sop00);
                // All three deletes go to the database in a single ExecuteBatch call.
                DBUtils.ExecuteBatch(ctx, sql);

            }
            catch (Exception e)
            {
                // Errors are only logged, so a failed delete leaves two copies with the same
                // FYYID, and GetOldInfoPKID then reads whichever row comes first.
                Logger.Error("BOS DeleteOldInfo:", e.Message, e);
            }

        }
        #endregion
        #region 最新数据保存
        static void InsertNewInfo(Context ctx, string status, HelpAssistantantInfo helpInfo)
        {

            try
            {
                //数据合法性校验:文档名称 必填、要有明细内容
                if (helpInfo == null || helpInfo.Contents == null || ObjectUtils.IsNullOrEmptyOrWhiteSpace(helpInfo.Name) || helpInfo.Contents.Count() == 0)
                    return;
                //数据转换
                SequenceReader reader = new SequenceReader(ctx);
                // A single new FID for the main row; every entry row of this document points at
                // it.
                long[] fids = reader.GetSequence<long>(HelpAssistantHelper.BOS_HELPASSISTANTINFO, 1).ToArray();

                List<SqlObject> sql = new List<SqlObject>();

                SqlObject sop00 = InsertMainTableInfo(ctx, status, helpInfo, fids[0]);

                // A null statement is left out of the batch rather than added.
                if (sop00 != null)
                    sql.Add(sop00);
                if (helpInfo.Contents != null)
                {
                    List<SqlObject> sqlSub = InsertSubTableInfo(ctx, fids[0], helpInfo.Contents);
                    sql.AddRange(sqlSub);
                }

                // Main, entry and detail statements run in one ExecuteBatch call, with the main
                // row first.
                if (sql.Count > 0)
                    DBUtils.ExecuteBatch(ctx, sql);

            }
            catch (Exception e)
            {
                Logger.Error("BOS InsertNewInfo:", e.Message, e);
            }

        }

        static SqlObject InsertMainTableInfo(Context ctx, string status, HelpAssistantantInfo helpInfo, long pkid)
        {

            try
            {
                string sql = string.Format("INSERT INTO {0} (FYYID,FID,FNAME,FNUMBER,FSUBSYSID,FOBJECTID,FVALIDDATE,FISSYSPRESET,FFORBIDSTATUS,FDOCUMENTSTATUS,FMODIFIERID,FCREATORID,FCREATEDATE,FMODIFYDATE,FHELPTYPE )  VALUES(@FYYID, @FID,@FNAME,@FNUMBER,@FSUBSYSID,@FOBJECTID,@FVALIDDATE,@FISSYSPRESET,@FFORBIDSTATUS,@FDOCUMENTSTATUS,@FMODIFIERID,@FCREATORID,@FCREATEDATE,@FMODIFYDATE,@FHELPTYPE)", BOS_HELPASSISTANTINFO);

                List<SqlParam> parameters = new List<SqlParam>();

                // FYYID holds the caller's key and FID the new internal id; this split is what
                // lets HasNewInfo tell the new copy from the old one.
                parameters.Add(new SqlParam("@FYYID", KDDbType.Int64, helpInfo.FID));
                parameters.Add(new SqlParam("@FID", KDDbType.Int64, pkid));
                parameters.Add(new SqlParam("@FNAME", KDDbType.String, helpInfo.Name));
                parameters.Add(new SqlParam("@FNUMBER", KDDbType.String, helpInfo.Number));
                parameters.Add(new SqlParam("@FSUBSYSID", KDDbType.String, helpInfo.SubSysId));
                parameters.Add(new SqlParam("@FOBJECTID", KDDbType.String, helpInfo.ObjectId));
                // Every saved row is marked preset ("1") with document status "C", created and
                // modified by the administrator id, and uses the current time for the valid,
                // create and modify dates.
                parameters.Add(new SqlParam("@FVALIDDATE", KDDbType.DateTime, DateTime.Now));
                parameters.Add(new SqlParam("@FISSYSPRESET", KDDbType.AnsiString, "1"));
                parameters.Add(new SqlParam("@FFORBIDSTATUS", KDDbType.AnsiString, status));
                parameters.Add(new SqlParam("@FDOCUMENTSTATUS", KDDbType.AnsiString, "C"));
                parameters.Add(new SqlParam("@FMODIFIERID", KDDbType.AnsiString, FormConst.AdministratorID));
                parameters.Add(new SqlParam("@FCREATORID", KDDbType.AnsiString, FormConst.AdministratorID));
                parameters.Add(new SqlParam("@FCREATEDATE", KDDbType.DateTime, DateTime.Now));
                parameters.Add(new SqlParam("@FMODIFYDATE", KDDbType.DateTime, DateTime.Now));
                parameters.Add(new SqlParam("@FHELPTYPE", KDDbType.String, helpInfo.HelpType));

                SqlObject sqlObj = new SqlObject(sql, parameters);

                return sqlObj;

            }
            catch (Exception e)
            {
                Logger.Error("BOS InsertMainTableInfo:", e.Message, e);

            }

            return null;

        }
        /// <summary>
        /// 构建附表sql数据,如果没有数据则无返回任何语句
        /// </summary>
        static List<SqlObject> InsertSubTableInfo(Context ctx, long fid, List<ContentInfo> contents)
        {

            // Returns an empty list when there are no contents. On an exception it returns the
            // statements built up to that point.
            List<SqlObject> sved = new List<SqlObject>();

            try
            {
                //数据合法性验证
                if (contents == null || contents.Count == 0)
                    return sved;

                string sql = string.Format("INSERT INTO {0} (FENTRYID,FID,FTITLE,FTYPE,FSEQ )  VALUES( @FENTRYID,@FID,@FTITLE,@FTYPE,@FSEQ )", BOS_HELPASSISTANTENTRY);
                //处理内码
                SequenceReader reader = new SequenceReader(ctx);
                // One entry id is drawn per content item as int, and the ids are assigned in list
                // order through i.
                int[] fids = reader.GetSequence<int>(HelpAssistantHelper.BOS_HELPASSISTANTENTRY, contents.Count).ToArray();
                Int32 i = 0;
                foreach (ContentInfo detailInfo in contents)
                {
                    List<SqlParam> parameters = new List<SqlParam>();

                    parameters.Add(new SqlParam("@FENTRYID", KDDbType.Int64, fids[i]));
                    parameters.Add(new SqlParam("@FID", KDDbType.Int64, fid));
                    parameters.Add(new SqlParam("@FTITLE", KDDbType.String, detailInfo.CTitle));
                    parameters.Add(new SqlParam("@FTYPE", KDDbType.String, detailInfo.CType));
                    parameters.Add(new SqlParam("@FSEQ", KDDbType.Int32, detailInfo.Seq));

                    SqlObject sqlObj = new SqlObject(sql, parameters);
                    sved.Add(sqlObj);
                    //处理详情
                    List<SqlObject> sqlDetail = InsertDetailTableInfo(ctx, fids[i], detailInfo.Details);
                    if (sqlDetail != null && sqlDetail.Count() > 0)
                    {
                        sved.AddRange(sqlDetail);
                    }
                    i++;
                }



            }
            catch (Exception e)
            {
                Logger.Error("BOS InsertSubTableInfo:", e.Message, e);
            }
            return sved;
        }
        /// <summary>
        /// 详情的sql组装
        /// </summary>
        /// <param name="entryId">附表的ID</param>
        static List<SqlObject> InsertDetailTableInfo(Context ctx, int entryId, List<DetailInfo> details)
        {
            List<SqlObject> sved = new List<SqlObject>();

            try
            {
                //数据合法性验证
                if (details == null || details.Count == 0)
                    return sved;
                // 处理详情内码

                SequenceReader reader = new SequenceReader(ctx);
                // One detail id is drawn per item and assigned in list order through i; every
                // detail shares the entryId passed in.
                int[] fids = reader.GetSequence<int>(HelpAssistantHelper.BOS_HELPASSISTANTDETAIL, details.Count).ToArray();
                string sql = string.Format(" INSERT INTO {0} (FENTRYID,FDETAILID,FLINKTYPE,FHELPBOOK,FURL,FTEXTTITLE,FTAG, FPIC,FSEQ)  VALUES( @FENTRYID,@FDETAILID,@FLINKTYPE,@FHELPBOOK,@FURL,@FTEXTTITLE,@FTAG,@FPIC,@FSEQ)", BOS_HELPASSISTANTDETAIL);
                Int32 i = 0;
                // Pic arrives as Base64 text and is stored as binary, and a null Pic stores null.
                // Text that is not valid Base64 makes Convert.FromBase64String throw, and the
                // catch below then returns only the details built before it.
                foreach (DetailInfo de in details)
                {
                    // 图片先转成2进制
                    byte[] pic = de.Pic == null ? null : Convert.FromBase64String(de.Pic);
                    List<SqlParam> parameters = new List<SqlParam>();

                    parameters.Add(new SqlParam("@FENTRYID", KDDbType.Int64, entryId));
                    parameters.Add(new SqlParam("@FDETAILID", KDDbType.Int64, fids[i]));
                    parameters.Add(new SqlParam("@FLINKTYPE", KDDbType.String, de.LinkType));
                    parameters.Add(new SqlParam("@FHELPBOOK", KDDbType.String, de.HelpBook));
                    parameters.Add(new SqlParam("@FURL", KDDbType.String, de.Url));
                    parameters.Add(new SqlParam("@FTEXTTITLE", KDDbType.String, de.TextTitle));
                    parameters.Add(new SqlParam("@FTAG", KDDbType.String, de.Tag));
                    parameters.Add(new SqlParam("@FPIC", KDDbType.Binary, pic));
                    parameters.Add(new SqlParam("@FSEQ", KDDbType.Int32, de.Seq));

                    SqlObject sqlObj = new SqlObject(sql, parameters);

                    sved.Add(sqlObj);
                    i++;
                }


            }
            catch (Exception e)
            {
                Logger.Error("BOS InsertDetailTableInfo:", e.Message, e);
            }
            return sved;
        }
        #endregion

        /// <summary>
        /// Deleting by FID before inserting makes each record replace any earlier row for that FID.
        /// Both statements run in one batch, and any error is only logged.
        /// </summary>
        static void InsertNewRedInfo(Context ctx, NewHelperRedInfo helpInfo)
        {
            try
            {
                List<SqlObject> sved = new List<SqlObject>();
                //组建sql
                string strSql = string.Format("DELETE  FROM {0} WHERE FID=@FID", BOS_HELPASSISTANTRED);

                SqlParam pm = new SqlParam("@FID", KDDbType.Int64, helpInfo.FID);

                SqlObject sqlObj = new SqlObject(strSql, pm);
                sved.Add(sqlObj);

                //新增
                string sql = string.Format("INSERT INTO {0} (FID,FVERSION,FVALIDDATE )  VALUES( @FID,@FVERSION,@FVALIDDATE)", BOS_HELPASSISTANTRED);

                List<SqlParam> parameters = new List<SqlParam>();

                parameters.Add(new SqlParam("@FID", KDDbType.Int32, helpInfo.FID));
                parameters.Add(new SqlParam("@FVERSION", KDDbType.Int32, helpInfo.Version));
                // FVALIDDATE records when the record was stored; it does not come from the
                // caller's data.
                parameters.Add(new SqlParam("@FVALIDDATE", KDDbType.DateTime, DateTime.Now));

                SqlObject sqone = new SqlObject(sql, parameters);
                sved.Add(sqone);
                DBUtils.ExecuteBatch(ctx, sved);

            }
            catch (Exception e)
            {
                Logger.Error("BOS InsertNewRedInfo error:", e.Message, e);
            }
        }
    }
}

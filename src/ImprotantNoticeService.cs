/*
 * Reads and updates notice and announcement data with direct SQL through DBUtils, filtering by the
 * user's locale LCID. The published-notice query is built per database type because row limiting
 * and substring syntax differ; each query returns at most 20 rows with the content cut to 30
 * characters. Publish status changes are made by parameterized updates over a comma-separated id
 * list that BuildFidFilter turns into one parameter per id. The new-function and announcement
 * readers map reader rows into item objects, keeping only entries that are not expired.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Core.Cloud;
using Kingdee.BOS.Core;
using Kingdee.BOS.App;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core.Const;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.DataEntity;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.App.Core
{
    /***
     * 重要通知(友好利益链协同相关)
     * ***/
    public class ImprotantNoticeService : IImprotantNoticeService
    {
        /// <summary>
        /// 获取当前发布日期的集合
        /// </summary>
        public  System.Data.DataTable  GetCurrentImportantNoticeList(Context ctx)
        {
            StringBuilder localef = new StringBuilder("/*dialect*/");
            // The LCID is concatenated into the SQL as a number. A notice matches when its
            // FLOCALEID is null, 0 or this value, for example 2052.
            string langCode = ctx.UserLocale.LCID.ToString();
            if(ctx.DatabaseType== DatabaseType.SQLServer)
            {
                // SQL Server limits with top 20, and casts the content to varchar(150) before
                // taking its leftmost 30 characters.
                localef.Append(@"select top 20 a.fid,a.ftitle,a.FNOTICETYPE,a.FPUBLISHER,a.FPUBLISHSTATUS,a.FPUBLISHDATE,a.FIMAGE,a.FIMAGEFILESERVER,a.FNEWSBRIEF,a.FLINK,Left(cast(a.FCONTENT as varchar(150)),30) as FCONTENT
                from T_BAS_IMPORTANTNOTICE  a where a.FPUBLISHSTATUS=1 and (a.FLOCALEID is null or a.FLOCALEID="+ langCode+" or a.FLOCALEID=0) order by FPUBLISHDATE DESC");
            }
            else if (ctx.DatabaseType == DatabaseType.MySql)
            {
                // MySQL limits with limit 20 after the descending sort by publish date.
                localef.Append(@"select a.fid,a.ftitle,a.FNOTICETYPE,a.FPUBLISHER,a.FPUBLISHSTATUS,a.FPUBLISHDATE,a.FIMAGE,a.FIMAGEFILESERVER,a.FNEWSBRIEF,a.FLINK,left(a.FCONTENT, 30) as FCONTENT
                from T_BAS_IMPORTANTNOTICE  a where a.FPUBLISHSTATUS=1 and (a.FLOCALEID is null or a.FLOCALEID=" + langCode + " or a.FLOCALEID=0) order by FPUBLISHDATE DESC limit 20 ");
            }
            else if (ctx.DatabaseType == DatabaseType.KingbaseSQLServer)
            {
                // Same shape as MySQL, but the publish status is compared with the string '1'.
                localef.Append(@"select a.fid,a.ftitle,a.FNOTICETYPE,a.FPUBLISHER,a.FPUBLISHSTATUS,a.FPUBLISHDATE,a.FIMAGE,a.FIMAGEFILESERVER,a.FNEWSBRIEF,a.FLINK,left(a.FCONTENT, 30) as FCONTENT
                from T_BAS_IMPORTANTNOTICE  a where a.FPUBLISHSTATUS='1' and (a.FLOCALEID is null or a.FLOCALEID=" + langCode + " or a.FLOCALEID=0) order by FPUBLISHDATE DESC limit 20 ");
            }
            else
            {
                // Any other database type uses ROWNUM in an outer query, so the 20-row limit is
                // applied after sorting, and SUBSTR starts at position 0.
                localef.Append(@"SELECT * FROM (SELECT a.fid, a.ftitle, a.FNOTICETYPE, a.FPUBLISHER, a.FPUBLISHSTATUS, a.FPUBLISHDATE, a.FIMAGE,a.FIMAGEFILESERVER,a.FNEWSBRIEF,a.FLINK, 
                SUBSTR(a.FCONTENT, 0, 30) FCONTENT FROM T_BAS_IMPORTANTNOTICE A WHERE a.FPUBLISHSTATUS = 1 AND (A.FLOCALEID IS NULL OR A.FLOCALEID=" + langCode + " OR a.FLOCALEID=0) ORDER BY FPUBLISHDATE DESC) WHERE ROWNUM <= 20");
            }
            // Only the first table of the result set is returned.
            return DBUtils.ExecuteDataSet(ctx, localef.ToString()).Tables[0];
        }

        /// <summary>
        /// 设置重要通知
        /// </summary>
        public int SetPublishStatus(Context ctx, int value, String fid)
        {
            //逻辑删除
            string sql = "";
            // -1 is returned when the id list yields no ids or when value is neither 0 nor 1.
            // Otherwise the result is whatever DBUtils.Execute returns.
            int i = -1;
            List<SqlParam> sqlParam = new List<SqlParam>();
            // Fills sqlParam with the id parameters first, so the publish-date parameter is
            // appended after them.
            string fidFilter = BuildFidFilter(fid, sqlParam);
            if (fidFilter.Length == 0)
            {
                return i;
            }
            if (value == 0)
            {
                // Value 0 unpublishes the rows and clears their publish date.
                sql = string.Format("update T_BAS_IMPORTANTNOTICE set FPUBLISHSTATUS=0,FPUBLISHDATE=null where fid in ({0})", fidFilter);
                i= DBUtils.Execute(ctx, sql, sqlParam);
            }
            else if (value == 1)
            {
                // Value 1 publishes the rows and stamps them with the current time of the
                // application server.
                sql = string.Format("update T_BAS_IMPORTANTNOTICE set FPUBLISHSTATUS=1,FPUBLISHDATE=@FPUBLISHDATE where fid in ({0})", fidFilter);
                // 给一个当前时间就行了
                sqlParam.Add(new SqlParam("FPUBLISHDATE", System.Data.DbType.DateTime, DateTime.Now));

                i=DBUtils.Execute(ctx, sql, sqlParam);
            }
            return i;
        }

        private static string BuildFidFilter(string fid, List<SqlParam> sqlParam)
        {
            List<string> names = new List<string>();
            if (!string.IsNullOrWhiteSpace(fid))
            {
                foreach (string id in fid.Split(','))
                {
                    string idValue = id.Trim().Trim('\'');
                    if (idValue.Length == 0)
                    {
                        continue;
                    }
                    // Numbering follows the count of kept ids, so skipped empty pieces leave no
                    // gaps in the names.
                    string name = "FID" + names.Count;
                    sqlParam.Add(new SqlParam(name, System.Data.DbType.String, idValue));
                    names.Add("@" + name);
                }
            }
            // An empty result tells SetPublishStatus that there is nothing to update.
            return string.Join(",", names);
        }

        /// <summary>
        /// Returns at most five non-expired new-function rows of the given console type that have a
        /// title row in the user's locale. No order is specified, so which five are returned
        /// depends on the database.
        /// </summary>
        public List<NewFunItem> GetNewFunData(Context ctx, string MainConsoleType)
        {
            string sql = @"select top 5 t.fdate,t.ffunctionid,t.ffunctiontype,tl.ftitle,tl.fdesc
                            from t_bas_newfunction t
                            inner join t_bas_newfunction_l tl on t.fid=tl.fid and tl.flocaleid=@localeid
                            where t.fmainconsoletype=@mainconsoletype and t.fisexpired='0' ";

            List<SqlParam> sqlParamList = new List<SqlParam>();
            sqlParamList.Add(new SqlParam("localeid", System.Data.DbType.Int32, ctx.UserLocale.LCID));
            sqlParamList.Add(new SqlParam("mainconsoletype", System.Data.DbType.String, MainConsoleType));

            List<NewFunItem> newFunItemList = new List<NewFunItem>();
            using (System.Data.IDataReader dr = DBUtils.ExecuteReader(ctx, sql, sqlParamList))
            {
                while (dr.Read())
                {
                    NewFunItem newFunItem = new NewFunItem();
                    newFunItem.Title = Convert.ToString(dr["ftitle"]);
                    // Convert.ToDateTime throws if fdate holds a null.
                    newFunItem.Date = Convert.ToDateTime(dr["fdate"]);
                    newFunItem.Description =Convert.ToString(dr["fdesc"]);
                    newFunItem.FuntionId= Convert.ToString(dr["ffunctionid"]);
                    newFunItem.FuntionType= Convert.ToString(dr["ffunctiontype"]);                     
                    newFunItemList.Add(newFunItem);
                }
                return newFunItemList;
            }
        }

        /// <summary>
        /// Lists the id and localized title of every non-expired announcement of the console type.
        /// Announcements without a title row in the user's locale are left out by the inner join.
        /// </summary>
        public List<AnnouncementSimpleItem> GetAnnouncementSimpleItems(Context ctx, string MainConsoleType)
        {
            List<AnnouncementSimpleItem> returnResult = new List<AnnouncementSimpleItem>();
            string sql = @"select t.fid,tl.ftitle  from t_bas_announcement t
                            inner join t_bas_announcement_l tl on tl.fid=t.fid and tl.flocaleid=@localeid
                            where t.fmainconsoletype=@mainconsoletype and t.fisexpired='0'";

            List<SqlParam> sqlParams = new List<SqlParam>
            {
                new SqlParam("localeid",System.Data.DbType.Int32,ctx.UserLocale.LCID),
                new SqlParam("mainconsoletype",System.Data.DbType.String,MainConsoleType)
            };

            using (System.Data.IDataReader dr = DBUtils.ExecuteReader(ctx, sql, sqlParams))
            {
                while (dr.Read())
                {
                    AnnouncementSimpleItem dataItem = new AnnouncementSimpleItem();
                    // fid is read as a 64-bit id, which matches the long id that
                    // GetAnnouncementDetail takes.
                    dataItem.Id =Convert.ToInt64(dr["fid"]);
                    dataItem.Title = Convert.ToString(dr["ftitle"]);                   
                    returnResult.Add(dataItem);
                }
            }
            return returnResult;
        }

        public AnnouncementItem GetAnnouncementDetail(Context ctx, long AnnouncementId)
        {        
            string sql = @"select t.fdate,tl.ftitle,tl.fcontent  from t_bas_announcement t
                            inner join t_bas_announcement_l tl on tl.fid=t.fid and tl.flocaleid=@localeid
                            where t.fid=@id";

            List<SqlParam> sqlParams = new List<SqlParam>
            {
                new SqlParam("localeid",System.Data.DbType.Int32,ctx.UserLocale.LCID),
                new SqlParam("id",System.Data.DbType.Int64,AnnouncementId)
            };

            // When no row matches the id and locale, this new object is returned with its default
            // values and its Id is not set.
            AnnouncementItem dataItem = new AnnouncementItem();
            using (System.Data.IDataReader dr = DBUtils.ExecuteReader(ctx, sql, sqlParams))
            {
                while (dr.Read())
                {                 
                    dataItem.Id = AnnouncementId;               
                    dataItem.Title = Convert.ToString(dr["ftitle"]);
                    dataItem.Content= Convert.ToString(dr["fcontent"]);
                    dataItem.PublishDate= Convert.ToDateTime(dr["fdate"]);
                    // Only the first matching row is used.
                    break;
                }
            }
            return dataItem;
        }

    }

}

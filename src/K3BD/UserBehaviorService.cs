/*
 * Stores user-behavior consent and each user's recent search clicks in database tables.
 * SaveUserExperiencePlan appends consent rows, and IsAgreed reads the newest one, then applies a
 * configuration switch. InsertUserClick keeps one row per console detail, user and source type,
 * either refreshing the row or adding it. GetTopSearch reads the current user's source-type-0 rows
 * newest first, and GetSearchMenuData turns them into at most 20 console menus. DeleteSearch trims
 * the history of all users. Except for the consent methods, errors are caught and returned in a
 * ResultInfo or logged.
 */
using Kingdee.BOS.App.Data;
using Kingdee.BOS.BusinessEntity;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Contracts.K3BD;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace Kingdee.BOS.App.Core.K3BD
{
    public class UserBehaviorService : IUserBehaviorService
    {
        /// <summary>
        /// Each call adds a new row and keeps the earlier ones. IsAgreed uses the row with the
        /// highest FID. FirstOrDefault yields 0 if the sequence call returns no value.
        /// </summary>
        public void SaveUserExperiencePlan(Context ctx, bool agree)
        {
            var service = new DBService();

            int fid = service.GetSequenceInt32(ctx, "T_BAS_USERBEHAVIORPLAN", 1).FirstOrDefault();
            // agree is stored as the character '1' or '0', matching the comparison in IsAgreed.
            // FTIME is the local server clock.
            List<SqlParam> sqlParams = new List<SqlParam>()
            {
                new SqlParam("@FID", KDDbType.Int32, fid),
                new SqlParam("@FAGREE", KDDbType.AnsiString, agree?'1':'0'),
                new SqlParam("@FTIME", KDDbType.DateTime, DateTime.Now)
            };
            string sql = " insert into T_BAS_USERBEHAVIORPLAN(FID, FAGREE, FTIME) values(@FID, @FAGREE, @FTIME) ";
            service.Execute(ctx, sql, sqlParams);
        }

        /// <summary>
        /// Starts at true, so an empty table counts as agreed. The configuration switch overrides
        /// everything. For example, the latest row '0' with the switch on gives false, no rows with
        /// the switch on gives true, and any row with the switch off gives false.
        /// </summary>
        public bool IsAgreed(Context ctx)
        {
            bool agreed = true;

            var service = new DBService();
            string sql = string.Format(" select top 1 FAGREE from T_BAS_USERBEHAVIORPLAN order by FID desc ");
            using (IDataReader reader = service.ExecuteReader(ctx, sql))
            {
                if (reader.Read())
                {
                    agreed = Convert.ToChar(reader["FAGREE"]) == '1';
                }
            }
            // The switch is checked after the query, so the table is read even when the result is
            // forced to false.
            if (Kingdee.BOS.KDConfiguration.Current.SendUserBehaviorData == true)
            {
                return agreed;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Upserts one row keyed by console detail id, user id and source type. An existing row
        /// gets a new search date and form id. Otherwise a full row is inserted. Any exception
        /// becomes Successful = false with its message.
        /// </summary>
        public ResultInfo InsertUserClick(Context ctx, UserSearchInfo searchInfo)
        {
            ResultInfo resultInfo = new ResultInfo();
            resultInfo.Successful = true;
            try
            {
                //判断是否存在，如果存在就更新搜索日期，如果不存在就插入
                var isUpdate = false;
                string existsSql = "select FCONSOLEDETAILID from T_SEC_USERLATELYSEARCH where FCONSOLEDETAILID=@FCONSOLEDETAILID and FUSERID=@FUSERID AND FSOURCETYPE=@FSOURCETYPE";
                List<SqlParam> existsParams = new List<SqlParam>()
                {
                    new SqlParam("@FCONSOLEDETAILID", KDDbType.String, searchInfo.ConsoleDetailId),
                     new SqlParam("@FUSERID", KDDbType.Int64, searchInfo.UserId),
                      new SqlParam("@FSOURCETYPE", KDDbType.Int32, searchInfo.SourceType)
                };
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, existsSql, existsParams))
                {
                    if (reader.Read())
                    {
                        isUpdate = true;
                    }
                }
                // Timestamps come from the platform time service, unlike the DateTime.Now used in
                // SaveUserExperiencePlan.
                var nowtime = Contracts.ServiceFactory.GetTimeService(ctx).GetSystemDateTime(ctx);
                if (isUpdate)
                {
                    // Only the date and form id change. FSUBSYSID and FTOPCLASSID keep the values
                    // from the first insert.
                    string updateSql = "Update T_SEC_USERLATELYSEARCH SET FSEARCHDATE=@FSEARCHDATE,FFORMID=@FFORMID WHERE FCONSOLEDETAILID=@FCONSOLEDETAILID AND FUSERID=@FUSERID AND FSOURCETYPE=@FSOURCETYPE";
                    List<SqlParam> updateParams = new List<SqlParam>
                    {
                       new SqlParam("@FSEARCHDATE", KDDbType.DateTime, nowtime),
                         new SqlParam("@FFORMID", KDDbType.String, searchInfo.FormId),
                        new SqlParam("@FCONSOLEDETAILID", KDDbType.String, searchInfo.ConsoleDetailId),
                        new SqlParam("@FUSERID", KDDbType.Int32, searchInfo.UserId),
                         new SqlParam("@FSOURCETYPE", KDDbType.Int32, searchInfo.SourceType)
                    };
                    DBUtils.Execute(ctx, updateSql, updateParams);

                }
                else
                {
                    // A GUID without hyphens, giving a 32-character hexadecimal key.
                    var id = Guid.NewGuid().ToString().Replace("-", "");
                    string insertSql = " INSERT INTO T_SEC_USERLATELYSEARCH(FID,FCONSOLEDETAILID,FFORMID,FUSERID,FSUBSYSID,FTOPCLASSID,FSEARCHDATE,FSOURCETYPE) VALUES(@FID,@FCONSOLEDETAILID,@FFORMID,@FUSERID,@FSUBSYSID,@FTOPCLASSID,@FSEARCHDATE,@FSOURCETYPE)";
                    List<SqlParam> insertParams = new List<SqlParam>
                    {
                        new SqlParam("@FID", KDDbType.String, id),
                        new SqlParam("@FCONSOLEDETAILID", KDDbType.String, searchInfo.ConsoleDetailId),
                        new SqlParam("@FFORMID", KDDbType.String, searchInfo.FormId),
                        new SqlParam("@FUSERID", KDDbType.Int64, searchInfo.UserId),
                        new SqlParam("@FSUBSYSID", KDDbType.String, searchInfo.SubSysId),
                        new SqlParam("@FTOPCLASSID", KDDbType.String, searchInfo.TopClassId),
                           new SqlParam("@FSEARCHDATE", KDDbType.DateTime, nowtime),
                           new SqlParam("@FSOURCETYPE", KDDbType.Int32, searchInfo.SourceType)

                    };
                    DBUtils.Execute(ctx, insertSql, insertParams);
                }
            }
            catch (Exception e)
            {
                resultInfo.Successful = false;
                resultInfo.Message = e.Message;
            }
            return resultInfo;
        }

        /// <summary>
        /// Orders menus by the user's recent searches. Each menu is a JSONArray whose element 0 is
        /// matched against ConsoleDetailId. History rows with no matching menu are skipped and not
        /// counted. If an exception occurs, it is logged and the menus gathered so far are
        /// returned.
        /// </summary>
        public JSONArray GetSearchMenuData(Context ctx)
        {
            JSONArray realmenus = new JSONArray();
            try
            {
                var subsysIds = new HashSet<string>();
                var topclassIds = new HashSet<string>();

                var menus = ServiceFactory.GetService<IMainConsoleServer>(ctx).GetSearchMenuData(ctx, Kingdee.BOS.App.Core.Utils.WebConfigHelper.CurrentSiteId, out subsysIds, out topclassIds);

                var topmenus = GetTopSearch(ctx);

                int realmenusIndex = 0;
                // Example: 25 history rows, 3 of them without a menu. Matches are added newest
                // first until the twentieth, and the remaining rows are never examined.
                foreach (var item in topmenus)
                {
                    var menu = menus.FirstOrDefault(a => ObjectUtils.GetString((a as JSONArray)[0]) == item.ConsoleDetailId);
                    if (menu != null)
                    {
                        realmenus.Add(menu);
                        realmenusIndex++;
                    }
                    if (realmenusIndex == 20)
                    {
                        break;
                    }
                }

                return realmenus;
            }
            catch (Exception ex)
            {
                Logger.Error("GetSearchMenuData Error:", ex.Message, ex);
            }
            return realmenus;
        }

        /// <summary>
        /// Returns every source-type-0 row of the current user with no limit. DeleteSearch is what
        /// bounds the count. On error it logs and returns the rows read so far.
        /// </summary>
        public List<UserSearchInfo> GetTopSearch(Context ctx)
        {
            List<UserSearchInfo> infos = new List<UserSearchInfo>();
            try
            {
                // Only source type 0 rows are read here, newest search date first.
                string topnsql = "SELECT FCONSOLEDETAILID,FFORMID,FSUBSYSID,FTOPCLASSID FROM T_SEC_USERLATELYSEARCH WHERE FUSERID=@FUSERID AND FSOURCETYPE=0 ORDER BY FSEARCHDATE DESC";
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, topnsql, new SqlParam("@FUSERID", KDDbType.Int32, ctx.UserId)))
                {
                    while (reader.Read())
                    {
                        UserSearchInfo info = new UserSearchInfo();
                        info.ConsoleDetailId = DBReaderUtils.GetString(reader, "FCONSOLEDETAILID");
                        info.FormId = DBReaderUtils.GetString(reader, "FFORMID");
                        info.SubSysId = DBReaderUtils.GetString(reader, "FSUBSYSID");
                        info.TopClassId = DBReaderUtils.GetString(reader, "FTOPCLASSID");
                        infos.Add(info);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("BOS", ex.Message, ex);
            }
            return infos;
        }

        /// <summary>
        /// Trims history for every user, not only the caller. Rows are numbered per user in two
        /// groups, source type 0 and all other types together, newest first, and rows past 40 are
        /// deleted. Example: a user with 45 type-0 rows and 10 type-2 rows loses the 5 oldest
        /// type-0 rows.
        /// </summary>
        public ResultInfo DeleteSearch(Context ctx)
        {
            ResultInfo resultInfo = new ResultInfo();
            resultInfo.Successful = true;
            try
            {
                // 删除旧的数据
                var deletetop40sql = " DELETE  T_SEC_USERLATELYSEARCH WHERE  fid in( SELECT FID  FROM (SELECT FID,  ROW_NUMBER() OVER(partition  by FUSERID,CASE WHEN FSOURCETYPE=0 THEN 0 ELSE 1 END ORDER BY FSEARCHDATE desc) AS ROWSNUM FROM T_SEC_USERLATELYSEARCH  ) T WHERE ROWSNUM>40)";
                DBUtils.Execute(ctx, deletetop40sql);
            }
            catch (Exception e)
            {
                resultInfo.Successful = false;
                resultInfo.Message = e.Message;
                Logger.Error("BOS", e.Message, e);
            }
            return resultInfo;
        }

    }
}

/*
 * Answers HR cloud message and login queries with direct SQL against the database of ctx. It
 * counts unread log messages, marks them read, reads a forbid flag and a message acceptor from the
 * settings rows with FID=1, and counts a user's logins within a one-day window. The methods share
 * no state, and each runs its own query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.SHRManagement
{
    /// <summary>
    /// SHR消息服务
    /// </summary>
    public class SHRMessageService : ISHRMessageService
    {
        #region ISHRMessageService 成员

        /// <summary>
        /// 是否存在未读消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public bool IsExistUnreadMsg(Context ctx)
        {
            bool unreadFlag = false;
            // A message counts as unread only when both FISREAD and FSTATUS are '0'.
            string sql = "SELECT COUNT(*) AS UNREADCOUNT FROM T_BAS_HRCLOUDLOG WHERE FISREAD ='0' AND FSTATUS='0';";
            // The default of -1 is returned when the query yields no value, which gives false.
            int unreadCount = DBUtils.ExecuteScalar<Int32>(ctx, sql, -1);
            if (unreadCount > 0)
            {
                unreadFlag = true;
            }
            return unreadFlag;
        }

        /// <summary>
        /// 设置已读消息数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        public int UpdateReadedMsg(Context ctx, string filter)
        {
            int rowCount = 0;
            string sql = string.Empty;
            // A non-blank filter replaces the default condition and is appended verbatim after
            // WHERE, so it must be a complete SQL condition. A null or blank filter marks every
            // unread message with status '0' as read.
            if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(filter))
            {
                sql = "UPDATE T_BAS_HRCLOUDLOG SET FISREAD='1' WHERE " + filter;
            }
            else
            {
                sql = "UPDATE T_BAS_HRCLOUDLOG SET FISREAD='1' WHERE FISREAD='0' AND FSTATUS='0'";
            }
            // Returns the number of rows the update affected.
            rowCount = DBUtils.Execute(ctx, sql);
            return rowCount;
        }

        /// <summary>
        /// 是否直接弹出消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public bool IsSHRForbidden(Context ctx)
        {
            bool isForbid = false;
            string sql = "SELECT FFORBIDSTATUS FROM T_SEC_SIMPLEPASSPORT WHERE FID=1;";
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (dataReader.Read())
                {
                    string forbidStatus = DBReaderUtils.GetString(dataReader, "FFORBIDSTATUS");
                    // Returns true only for a row whose FFORBIDSTATUS is "B". No row, or any other
                    // value, gives false.
                    if ((forbidStatus != null) && forbidStatus == "B")
                    {
                        return true;
                    }
                }
            }
            return isForbid;
        }

        /// <summary>
        /// 获取当前系统的消息接收者
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        public long GetMsgAcceptor(Context ctx)
        {
            long acceptor = 0;
            string sql = "SELECT FMESSAGEACCEPTOR FROM T_SEC_SIMPLEPASSPORT_S WHERE FID=1;";
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sql))
            {
                while (dataReader.Read())
                {
                    // Returns the first row's value parsed as long, and long.Parse throws if the
                    // value is null or not numeric. With no row the result is 0.
                    long messageAcceptor = long.Parse(DBReaderUtils.GetString(dataReader, "FMESSAGEACCEPTOR"));
                    return messageAcceptor;
                }
            }
            return acceptor;
        }

        /// <summary>
        /// 判断是否是第一次登录
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public bool IsTodayFirstTimeLogin(Context ctx, DateTime time)
        {
            // The window runs from time up to, but not including, time plus one day. If time is
            // midnight it covers that whole day; if time is 09:00 it runs to 09:00 the next day.
            string sql = "select count(*) as FCOUNT from T_BAS_USERLOGINSTATISTICS" +
                          " where FUSERID=@FUSERID and FLOGINTIME >= @FSTARTTIME and FLOGINTIME < @FSTOPTIME";
            int count = 0;
            List<SqlParam> paras = new List<SqlParam>()
            {
                new SqlParam("@FUSERID", KDDbType.Int64, ctx.UserId),
                new SqlParam("@FSTARTTIME", KDDbType.DateTime, time),
                new SqlParam("@FSTOPTIME", KDDbType.DateTime, time.AddDays(1)),
            };
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sql, paras))
            {
                while (dataReader.Read())
                {
                    // COUNT yields a single row, so this loop reads it once. The count is read as
                    // text and parsed.
                    count = int.Parse(DBReaderUtils.GetString(dataReader, "FCOUNT"));
                }
            }
            // Returns true only when no login row exists for the current user in the window.
            if (count > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取用户当天登录次数
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userid"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public int TodayLoginTimes(Context ctx, long userid, DateTime time)
        {
            // Same windowed query as IsTodayFirstTimeLogin, but for the given user id, and it
            // returns the raw count.
            string sql = "select count(*) as FCOUNT from T_BAS_USERLOGINSTATISTICS" +
                          " where FUSERID=@FUSERID and FLOGINTIME >= @FSTARTTIME and FLOGINTIME < @FSTOPTIME";
            int count = 0;
            List<SqlParam> paras = new List<SqlParam>()
            {
                new SqlParam("@FUSERID", KDDbType.Int64, userid),
                new SqlParam("@FSTARTTIME", KDDbType.DateTime, time),
                new SqlParam("@FSTOPTIME", KDDbType.DateTime, time.AddDays(1)),
            };
            using (IDataReader dataReader = DBUtils.ExecuteReader(ctx, sql, paras))
            {
                while (dataReader.Read())
                {
                    count = int.Parse(DBReaderUtils.GetString(dataReader, "FCOUNT"));
                }
            }
            return count;
        }

        #endregion
    }
}

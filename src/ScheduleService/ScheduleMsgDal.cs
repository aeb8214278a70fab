/*
 * Reads and writes schedule message data: message configurations per schedule type or per
 * receiving user, single message inserts run on the calling thread or queued on a worker, and
 * periodic removal of old messages. Each method opens its own query through DBUtils with
 * parameters and maps the reader rows into ScheduleMsgConfig objects. Error handling differs: the
 * single-type config read returns null on failure, the cleanup logs and carries on, and the other
 * methods let exceptions reach the caller.
 */
using System;
using Kingdee.BOS.App.Data;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using System.Data;
using Kingdee.BOS.Log;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.ScheduleService
{
    /// <summary>
    /// 日程消息相关的数据处理
    /// </summary>
    public class ScheduleMsgDal
    {
        /// <summary>
        /// 获得对某个日程类型设置的消息机制配置
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="scheduleTypeId"></param>
        /// <returns></returns>
        public List<ScheduleMsgConfig> GetScheduleMsgConfigInfo(Context ctx, String scheduleTypeId)
        {
            // Any failure, including a failed connection or query, returns null, while a type with
            // no configuration returns an empty list; callers must handle both.
            try
            {
                var sql = @"SELECT config.FMsgTypes,config.FMsgReceiver
                    FROM t_BAS_ScheduleMsgConfig config
                    INNER JOIN T_BAS_SCHEDULETYPE STYPE ON config.FSCHEDULETYPEID = STYPE.FSCHEDULETYPEID
                    WHERE STYPE.FSCHEDULETYPEID=@FSchduleTypeId";
                var pars = new List<SqlParam>()
                {
                    new SqlParam("@FSchduleTypeId", System.Data.DbType.AnsiString,scheduleTypeId)
                };
                using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, pars))
                {
                    var list = new List<ScheduleMsgConfig>();
                    while (reader.Read())
                    {
                        var config = new ScheduleMsgConfig();
                        config.MsgReceiver = reader["FMsgReceiver"].ToString();
                        config.MsgTypes = reader["FMsgTypes"].ToString();
                        list.Add(config);
                    }
                    return list;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 批量获取日程消息配置
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="scheduleTypeIds"></param>
        /// <returns></returns>
        public List<ScheduleMsgConfig> GetScheduleMsgConfigs(Context ctx, List<string> scheduleTypeIds)
        {
            List<ScheduleMsgConfig> configs = new List<ScheduleMsgConfig>();
            // A null or empty id list returns an empty list without touching the database.
            if (scheduleTypeIds == null || scheduleTypeIds.Count() == 0)
            {
                return configs;
            }

            // Duplicate ids are removed before both the row count given here and the array passed
            // as @typeIds, so the two match; the ids are joined through the FID column of the
            // table built from that parameter.
            string paraidFieldTable = StringUtils.GetSqlWithCardinality(scheduleTypeIds.Distinct().Count(), "@typeIds", 2, true);
            var sql = @"SELECT config.FMsgTypes,config.FMsgReceiver,config.FSCHEDULETYPEID
                    FROM t_BAS_ScheduleMsgConfig config
                     INNER JOIN " + paraidFieldTable + @" ids on config.FSCHEDULETYPEID = ids.FID";

            var pars = new List<SqlParam>()
            {
                new SqlParam("@typeIds", KDDbType.DataTable, scheduleTypeIds.Distinct().ToArray())
            };

            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, pars))
            {
                while (reader.Read())
                {
                    var config = new ScheduleMsgConfig();
                    config.MsgReceiver = reader["FMsgReceiver"].ToString();
                    config.MsgTypes = reader["FMsgTypes"].ToString();
                    // Unlike GetScheduleMsgConfigInfo, each row also carries its schedule type id,
                    // so callers can group the results by type.
                    config.ScheduleTypeId = reader["FSCHEDULETYPEID"].ToString();
                    configs.Add(config);
                }
                return configs;
            }
        }


        /// <summary>
        /// 异步生成日程消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public void InsertScheduleMsgAsyn(Context ctx, ScheduleMsg msg, Action<AsynResult> asynAction)
        {
            // Queues InsertScheduleMsg on MainWorker and returns at once; asynAction is handed to
            // the queue to receive the outcome.
            MainWorker.QuequeTask(ctx, () =>
            {
                InsertScheduleMsg(ctx, msg);
            },
                       asynAction);
        }

        /// <summary>
        /// 同步生成日程消息
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool InsertScheduleMsg(Context ctx, ScheduleMsg msg)
        {
            List<SqlObject> sqlList = new List<SqlObject>();
            string insertSql = string.Empty;
            // With no schedule name given, the name is read in the SQL from the type's localized
            // row for the user's locale; row_number keeps one row. If no such row exists nothing
            // is inserted, so the method returns false.
            if (string.IsNullOrEmpty(msg.ScheduelName))
            {
                insertSql = @"INSERT INTO t_BAS_ScheduleMsg (FMsgID,FScheduleTypeId,FScheduleName,FMsgType,FMsgHappenTime,FMsgDetail)
                       select @FMsgID ,@FScheduleTypeId ,fname,@FMsgType  ,@FMsgHappenTime ,  @FMsgDetail  
                        from (select fname, row_number() over(order by FScheduleTypeId ) rownumber 
                       from T_BAS_SCHEDULETYPE_l where fscheduleTypeid=@FScheduleTypeId and Flocaleid=@localeId ) tb where  rownumber=1";
            }
            else
            {
                insertSql = @"INSERT INTO t_BAS_ScheduleMsg (FMsgID,FScheduleTypeId,FScheduleName,FMsgType,FMsgHappenTime,FMsgDetail)
                      VALUES(@FMsgID,@FScheduleTypeId,@FScheduleName,@FMsgType,@FMsgHappenTime,@FMsgDetail)";
            }
            // An id is created only when the message has none, and it is written back to msg, so
            // the caller can read the id that was stored.
            if (ObjectUtils.IsNullOrEmpty(msg.ScheduleMsgId))
            {
                msg.ScheduleMsgId = SequentialGuid.NewGuid().ToString();
            }
            List<SqlParam> pars = new List<SqlParam>();
            pars.Add(new SqlParam("@FMsgID", DbType.AnsiString, msg.ScheduleMsgId));
            pars.Add(new SqlParam("@FScheduleTypeId", DbType.AnsiString, msg.ScheduleTypeId));
            // The parameter list follows the SQL chosen above: @localeId for the name lookup, or
            // @FScheduleName for the direct insert.
            if (string.IsNullOrEmpty(msg.ScheduelName))
            {
                pars.Add(new SqlParam("@localeId", DbType.Int32, ctx.UserLocale.LCID));
            }
            else
            {
                pars.Add(new SqlParam("@FScheduleName", DbType.AnsiString, msg.ScheduelName));
            }
            pars.Add(new SqlParam("@FMsgType", DbType.AnsiString, msg.MsgType.ToString()));
            pars.Add(new SqlParam("@FMsgHappenTime", DbType.DateTime, msg.HappenTime));
            pars.Add(new SqlParam("@FMsgDetail", DbType.AnsiString, msg.MsgDetail));
            sqlList.Add(new SqlObject(insertSql, pars));
            var rows = DBUtils.ExecuteBatch(ctx, sqlList);
            return rows > 0;
        }

        /// <summary>
        /// 获取某个用户的日程消息机制配置信息，未指定用户时取当前用户
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public List<ScheduleMsgConfig> GetConfigInfoByUserId(Context ctx, long userId = 0)
        {

            var sql = @"SELECT FMsgTypes,FSCHEDULETYPEID
                    FROM t_BAS_ScheduleMsgConfig 
                    WHERE FMsgreceiver=@FMsgreceiver";
            // Zero means the context user, for example a call with no userId reads the current
            // user's configurations; the user id is matched against FMsgreceiver.
            userId = userId == 0 ? ctx.UserId : userId;
            var pars = new List<SqlParam>()
            {
                new SqlParam("@FMsgreceiver", System.Data.DbType.Int64,userId),
            };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, pars))
            {
                var list = new List<ScheduleMsgConfig>();
                while (reader.Read())
                {
                    var config = new ScheduleMsgConfig();
                    config.ScheduleTypeId = reader["FSCHEDULETYPEID"].ToString();
                    config.MsgTypes = reader["FMsgTypes"].ToString();
                    list.Add(config);
                }
                return list;
            }
        }


        /// <summary>
        /// 自动清除Schedule
        /// </summary>
        public void AutoClearSchduelMsg(Context ctx)
        {
            try
            {
                TimeService timeserver = new TimeService();
                // The cutoff is based on the time the system reports through TimeService, not the
                // local machine clock.
                DateTime currentTime = timeserver.GetSystemDateTime(ctx);
                DateTime clearTime = currentTime.AddDays(-30);
                SqlParam paraValue = new SqlParam("@clearTime", KDDbType.DateTime, clearTime);
                string strsql = "SELECT Count(1) rws FROM t_BAS_ScheduleMsg WHERE FMsgHappenTime < @clearTime ";
                int rowCount = DBUtils.ExecuteScalar<int>(ctx, strsql, 0, paraValue);
                // Nothing older than the cutoff means no delete statements are run.
                if (rowCount <= 0) return;
                int pagecount = 1000;
                // The number of batches is the count divided by 1000 rounded up; for example, 2500
                // old rows gives 2 remainder 500, so 3 batches, deleting 1000, 1000 and 500.
                int rows = rowCount % pagecount == 0 ? rowCount / pagecount : (rowCount / pagecount + 1);
                for (int i = 0; i < rows; i++)
                {
                    string deletesql = @"DELETE FROM t_BAS_ScheduleMsg where FMSGID in(
                                      select top 1000 FMSGID FROM t_BAS_ScheduleMsg WHERE  FMsgHappenTime < @clearTime) ";
                    DBUtils.Execute(ctx, deletesql, paraValue);
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failed cleanup does not stop the calling
                // job.
                Logger.Error("ClearScheduleMsgLog", ex.Message, ex);
            }
        }
    }
}

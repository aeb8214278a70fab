/*
 * Reads batch schedule rows from T_BAS_SCHEDULEINFO joined to T_BAS_SCHEDULETYPE and turns them
 * into Schedule objects, a progress value, preset flags or a status. Each mapping method builds a
 * parameterized query and opens a reader with DBUtils.ExecuteReader inside a using block. It then
 * copies columns onto a Schedule, stamps it with the caller's Context and attaches message
 * configurations through the shared ScheduleMsgDal. The list methods collect type ids while
 * reading and fetch all configurations in one call after the loop. The single-object methods fetch
 * them per row. Apart from that helper the class keeps no state between calls, and no call order
 * is required.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Core;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.App.Core.ScheduleService
{
    /// <summary>
    /// 批处理读取dao对象
    /// </summary>
    public class ScheduleReader
    {
        /// <summary>
        /// Data-access helper for schedule message configurations, created once per reader instance
        /// and shared by every method that fills Schedule.MsgConfigs.
        /// </summary>
        private ScheduleMsgDal _msgDal = new ScheduleMsgDal();

        /// <summary>
        /// 读取系统配置已经开启的批处理实体列表，用于系统启动时调用
        /// 计划结束的批处理不能被查询出来
        /// </summary>
        public IList<Schedule> GetAllScheduleList(Context ctx)
        {
            // Collects one type id per row read, duplicates included, so message configurations
            // can be fetched in a single batch after the reader loop.
            List<string> _scheduleTypes = new List<string>();
            // Only rows with execute, begin and end times set are returned, so the
            // Convert.ToDateTime calls below never meet DBNull. The status must be TASK or
            // RUNNING, and the end time must not lie before the moment of the call.
            const string _sql = @"SELECT SINFO.FSCHEDULEID,SINFO.FSCHEDULETYPEID,SINFO.FMINEXECUTEINTERVAL,SINFO.FEXECUTEINTERVAL,SINFO.FEXECUTEINTERVALUNIT,SINFO.FEXECUTETIME,SINFO.FBEGINTIME,SINFO.FSTATUS,
                    SINFO.FENDTIME,STYPE.FSCHEDULECLASS,SINFO.FISASYNCJOB,SINFO.FPARAMETERFORMID,SINFO.FPARAMETERS,SINFO.FISAUTOEXECUTE,SINFO.FCRON FROM T_BAS_SCHEDULEINFO SINFO
                    INNER JOIN T_BAS_SCHEDULETYPE STYPE ON SINFO.FSCHEDULETYPEID = STYPE.FSCHEDULETYPEID
                    WHERE SINFO.FEXECUTETIME IS NOT NULL AND SINFO.FBEGINTIME IS NOT NULL AND SINFO.FENDTIME IS NOT NULL
                    AND (SINFO.FSTATUS=@FSTATUS OR SINFO.FSTATUS =@FSTATUS1)  
                    AND SINFO.FENDTIME >= @FENDTIME";
            // Status values are sent as the enum's integer value rendered as text to match the
            // string-typed FSTATUS comparison; the end-time cutoff is the local clock at call
            // time.
            var sqlparams = new List<SqlParam>()
            {
                new SqlParam("@FSTATUS", DbType.AnsiString, ((int)ScheduleStatus.TASK).ToString()),
                new SqlParam("@FSTATUS1", DbType.AnsiString, ((int)ScheduleStatus.RUNNING).ToString()),
                new SqlParam("@FENDTIME",DbType.DateTime, DateTime.Now)
            };
            // The using block disposes the reader before the list is returned, and also when a
            // conversion throws partway through the loop.
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, _sql, sqlparams))
            {
                IList<Schedule> allSchedules = new List<Schedule>();
                while (reader.Read())
                {
                    // A new Schedule per row, each carrying the caller's Context.
                    var schedule = new Schedule();
                    schedule.ScheduleId = reader["FSCHEDULEID"].ToString();
                    schedule.ScheduleTypeId = reader["FSCHEDULETYPEID"].ToString();
                    // Convert.ToInt32 throws on DBNull, so a null interval column stops the whole
                    // read here, whereas GetAutoRecoverSchedules reads these columns through
                    // Object2Int.
                    schedule.MinExecuteInterval = Convert.ToInt32(reader["FMINEXECUTEINTERVAL"]);
                    schedule.ExecuteInterval = Convert.ToInt32(reader["FEXECUTEINTERVAL"]);
                    schedule.ExecuteIntervalUnit = (ExecuteIntervalUnit)Convert.ToInt32(reader["FEXECUTEINTERVALUNIT"]);
                    schedule.ExecuteTime = Convert.ToDateTime(reader["FEXECUTETIME"]);
                    schedule.Cron = reader["FCRON"].ToString();
                    schedule.BeginTime = Convert.ToDateTime(reader["FBEGINTIME"]);
                    schedule.EndTime = Convert.ToDateTime(reader["FENDTIME"]);
                    schedule.ScheduleClass = reader["FSCHEDULECLASS"].ToString();
                    schedule.ParameterFormId = ObjectUtils.Object2String(reader["FPARAMETERFORMID"]);
                    schedule.Parameters = ObjectUtils.Object2String(reader["FPARAMETERS"]);
                    // IsAsyncJob is only ever set to true here; any value other than "1" leaves
                    // whatever default the new Schedule has.
                    string isAsynchronousJob = DBReaderUtils.GetString(reader, "FISASYNCJOB");
                    if (isAsynchronousJob == "1")
                    {
                        schedule.IsAsyncJob = true;
                    }
                    schedule.Status = (ScheduleStatus)Convert.ToInt32(reader["FSTATUS"]);
                    schedule.Context = ctx;

                    // Inverse test: any value other than "0" counts as auto-execute, so the flag
                    // is true unless explicitly switched off.
                    string fIsAutoExecute = DBReaderUtils.GetString(reader, "FISAUTOEXECUTE");
                    schedule.FISAutoExecute = fIsAutoExecute != "0";
                    _scheduleTypes.Add(schedule.ScheduleTypeId);
                    allSchedules.Add(schedule);
                }
                // One batched lookup for every collected type id; it still runs, with an empty
                // list, when the query returned no rows.
                List<ScheduleMsgConfig> lstConfig = this._msgDal.GetScheduleMsgConfigs(ctx, _scheduleTypes);
                // Each schedule receives only the configurations whose ScheduleTypeId equals its
                // own; a schedule with no match gets an empty list.
                allSchedules.ToList().ForEach(e => e.MsgConfigs = lstConfig.Where(x => x.ScheduleTypeId == e.ScheduleTypeId).ToList());
                return allSchedules;
            }
        }

        /// <summary>
        /// 通过批处理ID实体对象
        /// </summary>
        public Schedule GetSchedule(Context ctx, string scheduleId)
        {
            // No status or end-time filter here: any schedule with this id is read, including
            // finished ones.
            const string _sql = @"SELECT SINFO.FSCHEDULEID,SINFO.FSCHEDULETYPEID,SINFO.FMINEXECUTEINTERVAL,SINFO.FEXECUTEINTERVAL,SINFO.FEXECUTEINTERVALUNIT,SINFO.FEXECUTETIME,SINFO.FBEGINTIME,
                    SINFO.FENDTIME,STYPE.FSCHEDULECLASS,SINFO.FISASYNCJOB,SINFO.FSTATUS,SINFO.FPARAMETERFORMID,SINFO.FPARAMETERS ,SINFO.FISAUTOEXECUTE  ,SINFO.FCRON
                    FROM T_BAS_SCHEDULEINFO SINFO 
                    INNER JOIN T_BAS_SCHEDULETYPE STYPE ON SINFO.FSCHEDULETYPEID = STYPE.FSCHEDULETYPEID 
                    WHERE SINFO.FSCHEDULEID=@FSCHEDULEID";
            var sqlparams = new List<SqlParam>() { new SqlParam("@FSCHEDULEID", DbType.AnsiString, scheduleId) };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, _sql, sqlparams))
            {

                // Created before the loop, so when no row matches the caller still gets a Schedule
                // with none of the fields below assigned; if several rows matched, each would
                // overwrite the previous and the last one read wins.
                var schedule = new Schedule();
                while (reader.Read())
                {
                    schedule.ScheduleId = reader["FSCHEDULEID"].ToString();
                    schedule.ScheduleTypeId = reader["FSCHEDULETYPEID"].ToString();
                    schedule.MinExecuteInterval = Convert.ToInt32(reader["FMINEXECUTEINTERVAL"]);
                    schedule.ExecuteInterval = Convert.ToInt32(reader["FEXECUTEINTERVAL"]);
                    schedule.ExecuteIntervalUnit = (ExecuteIntervalUnit)Convert.ToInt32(reader["FEXECUTEINTERVALUNIT"]);
                    schedule.ExecuteTime = Convert.ToDateTime(reader["FEXECUTETIME"]);
                    schedule.Cron = reader["FCRON"].ToString();
                    schedule.BeginTime = Convert.ToDateTime(reader["FBEGINTIME"]);
                    schedule.EndTime = Convert.ToDateTime(reader["FENDTIME"]);
                    schedule.ScheduleClass = reader["FSCHEDULECLASS"].ToString();
                    string isAsynchronousJob = DBReaderUtils.GetString(reader, "FISASYNCJOB");
                    if (isAsynchronousJob == "1")
                    {
                        schedule.IsAsyncJob = true;
                    }
                    // Unlike GetAllScheduleList, a null status goes through Object2Int with 0 as
                    // the fallback instead of throwing.
                    schedule.Status = (ScheduleStatus)ObjectUtils.Object2Int(reader["FSTATUS"], 0);
                    schedule.ParameterFormId = ObjectUtils.Object2String(reader["FPARAMETERFORMID"]);
                    schedule.Parameters = ObjectUtils.Object2String(reader["FPARAMETERS"]);
                    schedule.Context = ctx;

                    string fIsAutoExecute = DBReaderUtils.GetString(reader, "FISAUTOEXECUTE");
                    schedule.FISAutoExecute = fIsAutoExecute != "0";
                    // Configurations are fetched per row for this one type id instead of in a
                    // batch.
                    schedule.MsgConfigs = this._msgDal.GetScheduleMsgConfigInfo(ctx, schedule.ScheduleTypeId);
                }
                return schedule;
            }
        }

        /// <summary>
        /// 通过批处理类型ID获取实体对象
        /// </summary>
        public Schedule GetScheduleByTypeId(Context ctx, string scheduleTypeId)
        {
            // The LEFT JOIN keeps the schedule even when no localized name exists for the user's
            // locale, in which case FName comes back null.
            const string sql = @"SELECT SINFO.FSCHEDULEID,SINFO.FSCHEDULETYPEID,SINFO.FMINEXECUTEINTERVAL,SINFO.FEXECUTEINTERVAL,SINFO.FEXECUTEINTERVALUNIT,SINFO.FEXECUTETIME,SINFO.FBEGINTIME,
                    SINFO.FENDTIME,STYPE.FSCHEDULECLASS,SINFO.FISASYNCJOB,SINFO.FSTATUS,SINFO.FPARAMETERFORMID,SINFO.FPARAMETERS, SINFO.FPROGRESS ,SINFO.FISAUTOEXECUTE ,SINFO.FCRON,
                    TYPEL.FName
                    FROM T_BAS_SCHEDULEINFO SINFO 
                    INNER JOIN T_BAS_SCHEDULETYPE STYPE ON SINFO.FSCHEDULETYPEID = STYPE.FSCHEDULETYPEID 
                    LEFT JOIN T_BAS_SCHEDULETYPE_L TYPEL ON STYPE.FScheduleTypeId = TYPEL.FScheduleTypeId and TYPEL.FLocaleId=@LocaleId
                    WHERE SINFO.FEXECUTETIME IS NOT NULL AND SINFO.FBEGINTIME IS NOT NULL AND SINFO.FENDTIME IS NOT NULL
                    AND STYPE.FSCHEDULETYPEID=@FSCHEDULETYPEID";//此方法用于系统控制台的单个批处理日志查询 ，需要屏蔽掉SINFO.FSTATUS判断
            // LocaleId is taken from the caller's UserLocale, so the same type id can yield a
            // different Name for users with different languages.
            var sqlparams = new List<SqlParam>() { new SqlParam("@FSCHEDULETYPEID", KDDbType.AnsiString, scheduleTypeId), new SqlParam("@LocaleId", KDDbType.Int32, ctx.UserLocale.LCID) };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, sqlparams))
            {

                // Same single-object pattern as GetSchedule: an unassigned Schedule when no row
                // matches, and the last row wins when several schedules share the type id.
                var schedule = new Schedule();
                while (reader.Read())
                {
                    schedule.ScheduleId = reader["FSCHEDULEID"].ToString();
                    schedule.ScheduleTypeId = reader["FSCHEDULETYPEID"].ToString();
                    schedule.MinExecuteInterval = Convert.ToInt32(reader["FMINEXECUTEINTERVAL"]);
                    schedule.ExecuteInterval = Convert.ToInt32(reader["FEXECUTEINTERVAL"]);
                    schedule.ExecuteIntervalUnit = (ExecuteIntervalUnit)Convert.ToInt32(reader["FEXECUTEINTERVALUNIT"]);
                    schedule.ExecuteTime = Convert.ToDateTime(reader["FEXECUTETIME"]);
                    schedule.Cron = reader["FCRON"].ToString();
                    schedule.BeginTime = Convert.ToDateTime(reader["FBEGINTIME"]);
                    schedule.EndTime = Convert.ToDateTime(reader["FENDTIME"]);
                    schedule.ScheduleClass = reader["FSCHEDULECLASS"].ToString();
                    string isAsynchronousJob = DBReaderUtils.GetString(reader, "FISASYNCJOB");
                    if (isAsynchronousJob == "1")
                    {
                        schedule.IsAsyncJob = true;
                    }
                    schedule.Status = (ScheduleStatus)ObjectUtils.Object2Int(reader["FSTATUS"], 0);
                    schedule.ParameterFormId = ObjectUtils.Object2String(reader["FPARAMETERFORMID"]);
                    schedule.Parameters = ObjectUtils.Object2String(reader["FPARAMETERS"]);
                    schedule.Context = ctx;
                    // Among the Schedule mappers only this one reads FPROGRESS; a null value
                    // becomes 0.
                    schedule.Progress = ObjectUtils.Object2Int(reader["FPROGRESS"], 0);

                    string fIsAutoExecute = DBReaderUtils.GetString(reader, "FISAUTOEXECUTE");
                    schedule.FISAutoExecute = fIsAutoExecute != "0";
                    schedule.MsgConfigs = this._msgDal.GetScheduleMsgConfigInfo(ctx, schedule.ScheduleTypeId);
                    // The localized type name, possibly from a null FName, is wrapped in a
                    // LocaleValue.
                    schedule.Name = new LocaleValue(ObjectUtils.Object2String(reader["FName"]));
                }
                return schedule;
            }
        }

        /// <summary>
        /// 通过批处理ID获取进度
        /// </summary>
        public int GetSchedulProgress(Context ctx, string scheduleId)
        {
            // Because of the inner join, a schedule whose type row is missing yields no row and
            // the method returns 0 for it.
            const string sql = @"SELECT SINFO.FPROGRESS
                    FROM T_BAS_SCHEDULEINFO SINFO 
                    INNER JOIN T_BAS_SCHEDULETYPE STYPE ON SINFO.FSCHEDULETYPEID = STYPE.FSCHEDULETYPEID 
                    WHERE SINFO.FSCHEDULEID=@FSCHEDULEID";
            var sqlparams = new List<SqlParam>() { new SqlParam("@FSCHEDULEID", DbType.AnsiString, scheduleId) };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, sqlparams))
            {
                // Stays 0 when no row matches; if several rows matched, the last one's progress
                // would be returned, and Convert.ToInt32 throws when FPROGRESS is null.
                int progress = 0;
                while (reader.Read())
                {
                    progress = Convert.ToInt32(reader["FPROGRESS"]);
                }
                return progress;
            }
        }

        /// <summary>
        /// 获取需要自动恢复的批处理实体列表 当作业服务启动，配置了自动恢复功能，并且该批处理处于失效状态时自动恢复
        /// </summary>       
        internal List<Schedule> GetAutoRecoverSchedules(Context ctx)
        {
            List<string> _scheduleTypes = new List<string>();
            var schedules = new List<Schedule>();
            // Admits only schedules flagged FISAUTOEXECUTE='1' whose stored status is RUNNING or
            // STOPPED; unlike GetAllScheduleList there is no end-time cutoff.
            const string _sql = @"SELECT SINFO.FSCHEDULEID,SINFO.FSCHEDULETYPEID,SINFO.FMINEXECUTEINTERVAL,SINFO.FEXECUTEINTERVAL,SINFO.FEXECUTEINTERVALUNIT,SINFO.FEXECUTETIME,SINFO.FBEGINTIME,
                    SINFO.FENDTIME,STYPE.FSCHEDULECLASS,SINFO.FISASYNCJOB,SINFO.FSTATUS,SINFO.FPARAMETERFORMID,SINFO.FPARAMETERS ,SINFO.FISAUTOEXECUTE ,SINFO.FCRON,
                    SINFO.FAUTORECOVERYTIME
                    FROM T_BAS_SCHEDULEINFO SINFO 
                    INNER JOIN T_BAS_SCHEDULETYPE STYPE ON SINFO.FSCHEDULETYPEID = STYPE.FSCHEDULETYPEID 
                    WHERE  SINFO.FEXECUTETIME IS NOT NULL AND SINFO.FBEGINTIME IS NOT NULL AND SINFO.FENDTIME IS NOT NULL
                           AND (SINFO.FSTATUS=@FSTATUS OR SINFO.FSTATUS=@FSTATUS1) AND SINFO.FISAUTOEXECUTE='1' ";
            var sqlparams = new List<SqlParam>()
            {
                new SqlParam("@FSTATUS",KDDbType.AnsiString,((int)ScheduleStatus.RUNNING).ToString()),
                new SqlParam("@FSTATUS1",KDDbType.AnsiString,((int)ScheduleStatus.STOPPED).ToString())
            };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, _sql, sqlparams))
            {
                while (reader.Read())
                {
                    // A fresh Schedule per row, collected together with its type id for the
                    // batched configuration lookup after the loop.
                    var schedule = new Schedule();
                    schedule.ScheduleId = reader["FSCHEDULEID"].ToString();
                    schedule.ScheduleTypeId = reader["FSCHEDULETYPEID"].ToString();
                    // Intervals use Object2Int with a 0 fallback, so a null interval reads as 0
                    // instead of throwing.
                    schedule.MinExecuteInterval = ObjectUtils.Object2Int(reader["FMINEXECUTEINTERVAL"], 0);
                    schedule.ExecuteInterval = ObjectUtils.Object2Int(reader["FEXECUTEINTERVAL"], 0);
                    schedule.ExecuteIntervalUnit = (ExecuteIntervalUnit)Convert.ToInt32(reader["FEXECUTEINTERVALUNIT"]);
                    schedule.ExecuteTime = Convert.ToDateTime(reader["FEXECUTETIME"]);
                    schedule.Cron = reader["FCRON"].ToString();
                    schedule.BeginTime = Convert.ToDateTime(reader["FBEGINTIME"]);
                    schedule.EndTime = Convert.ToDateTime(reader["FENDTIME"]);
                    schedule.ScheduleClass = reader["FSCHEDULECLASS"].ToString();
                    string isAsynchronousJob = DBReaderUtils.GetString(reader, "FISASYNCJOB");
                    if (isAsynchronousJob == "1")
                    {
                        schedule.IsAsyncJob = true;
                    }
                    // The stored status is discarded: every returned schedule, a STOPPED one
                    // included, is marked RUNNING.
                    schedule.Status = ScheduleStatus.RUNNING;
                    schedule.ParameterFormId = ObjectUtils.Object2String(reader["FPARAMETERFORMID"]);
                    schedule.Parameters = ObjectUtils.Object2String(reader["FPARAMETERS"]);
                    schedule.Context = ctx;

                    // True by construction, since the query only admits FISAUTOEXECUTE='1'.
                    schedule.FISAutoExecute = true;
                    // Only this method reads the auto-recovery time; a null value becomes 0.
                    schedule.FAutoRecoveryTime = ObjectUtils.Object2Int(reader["FAUTORECOVERYTIME"], 0);

                    schedules.Add(schedule);
                    _scheduleTypes.Add(schedule.ScheduleTypeId);
                }
                List<ScheduleMsgConfig> lstConfig = this._msgDal.GetScheduleMsgConfigs(ctx, _scheduleTypes);
                // Same per-schedule filtering as in GetAllScheduleList; schedules without a
                // matching configuration get an empty list.
                schedules.ToList().ForEach(e => e.MsgConfigs = lstConfig.Where(x => x.ScheduleTypeId == e.ScheduleTypeId).ToList());
                return schedules;
            }
        }

        /// <summary>
        /// 获取批处理预设结果
        /// </summary>
        public Dictionary<string, int> GetSchedulePreInfo(Context ctx, string[] scheduleIds)
        {
            // Keyed by schedule type id: the incoming values are compared with FSCHEDULETYPEID,
            // not FSCHEDULEID.
            Dictionary<string, int> preSets = new Dictionary<string, int>();
            List<SqlParam> pars = new List<SqlParam>();

            // Duplicates are removed first, so the branch choice and parameter count use distinct
            // values, e.g. {"A","A","B"} becomes two ids and takes the IN-list branch. A null
            // array makes Distinct throw ArgumentNullException.
            scheduleIds = scheduleIds.Distinct().ToArray();
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT t0.FIsSysPreSet,t0.FSCHEDULETYPEID");
            sql.AppendLine(" FROM T_BAS_SCHEDULEINFO t0 ");
            sql.AppendLine(" INNER JOIN T_BAS_SCHEDULETYPE t1 ON t0.FSCHEDULETYPEID = t1.FSCHEDULETYPEID");

            // Exactly one id uses a plain equality test with a single parameter.
            if (scheduleIds.Count() == 1)
            {
                sql.AppendLine(" WHERE t0.FSCHEDULETYPEID = @FScheduleId");
                SqlParam par1 = new SqlParam("@FScheduleId", KDDbType.AnsiString, scheduleIds[0]);
                pars.Add(par1);
            }
            else if (scheduleIds.Count() <= 20)
            {
                // Two to twenty ids, and also zero, get one numbered parameter each; three ids
                // produce IN (@FScheduleId0,@FScheduleId1,@FScheduleId2).
                List<string> parNames = new List<string>();
                for (int index = 0; index < scheduleIds.Length; index++)
                {
                    string parName = "@FScheduleId" + index;
                    parNames.Add(parName);
                    pars.Add(new SqlParam(parName, KDDbType.AnsiString, scheduleIds[index]));
                }
                // With zero ids the parentheses would be empty, which is not valid SQL, so a
                // literal '' is placed there instead.
                string inList = parNames.Count > 0 ? string.Join(",", parNames) : "''";
                sql.AppendFormat(" WHERE t0.FSCHEDULETYPEID  IN ({0})", inList).AppendLine();
            }
            else
            {
                // More than twenty ids are passed as one table-valued parameter of type
                // udt_varchartable and joined in as alias t2 on its FID column, keeping the
                // parameter count fixed.
                var par1 = "@FID";
                string tableVarSql = StringUtils.GetSqlWithCardinality(scheduleIds.Length, par1, 2, true);
                sql.AppendFormat(" INNER JOIN {0} t2 on t0.FSCHEDULETYPEID = t2.FID", tableVarSql);
                SqlParam par2 = new SqlParam(par1, KDDbType.udt_varchartable, scheduleIds);
                pars.Add(par2);
            }
            // The reader is disposed before the dictionary is returned.
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql.ToString(), pars))
            {
                int isSysPreSet = 0;
                string _scheduleTypeId = string.Empty;
                while (reader.Read())
                {
                    isSysPreSet = ObjectUtils.Object2Int(reader["FIsSysPreSet"], 0);
                    _scheduleTypeId = ObjectUtils.Object2String(reader["FSCHEDULETYPEID"]);
                    // Indexer assignment instead of Add, so several schedules of the same type
                    // overwrite each other and the last row read wins instead of throwing on a
                    // duplicate key.
                    preSets[_scheduleTypeId] = isSysPreSet;
                }
            }
            // Ids with no matching row are absent from the result, so reading one of them with the
            // indexer throws KeyNotFoundException.
            return preSets;
        }

        /// <summary>
        /// 获取批处理执行状态
        /// </summary>
        internal static ScheduleStatus GetScheduleStatus(Context ctx, string scheduleId)
        {
            // TASK is what the caller gets when no row matches the id.
            var status = ScheduleStatus.TASK;

            const string sql = @"SELECT t0.FSTATUS FROM T_BAS_SCHEDULEINFO t0 
                    WHERE t0.FSCHEDULEID=@FSCHEDULEID";
            var sqlparams = new List<SqlParam>() { new SqlParam("@FSCHEDULEID", DbType.AnsiString, scheduleId) };
            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql, sqlparams))
            {
                while (reader.Read())
                {
                    // Only the first row is read before the break; a null FSTATUS falls back to 0
                    // and is then cast to ScheduleStatus.
                    status = (ScheduleStatus)ObjectUtils.Object2Int(reader["FSTATUS"], 0);
                    break;
                }
            }
            return status;
        }

    }
}

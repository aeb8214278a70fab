/*
 * Reads warning data from the database for the scheduling service. It loads warn solutions joined
 * with their cycle settings into WarnSchedule objects, rebuilds message entities so earlier
 * execution details can be resent, and applies a license and demo-record limit before warnings
 * run. GetWarnScheduleList clones a template schedule for each solution and fills it through
 * PackageWarnScheduleInfo. PackageWarnScheduleInfo uses AnalyseExecuteTime to align daily
 * execution times with the cycle's time of day. WarnLicControl times itself with
 * WarnScheduleExecuteTimeSpan, so a rejected precise run can be recorded with its duration through
 * WarnWriter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Kingdee.BOS.App.Core.ScheduleService;
using Kingdee.BOS.App.Data;
using Kingdee.BOS.Contracts;
using Kingdee.BOS.Core;
using Kingdee.BOS.Core.Warn;
using Kingdee.BOS.Core.Warn.Enums;
using Kingdee.BOS.Core.Warn.Time;
using Kingdee.BOS.ProductModel;
using Kingdee.BOS.VerificationHelper;
using Kingdee.BOS.VerificationHelper.Verifiers;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.BOS.BusinessEntity.BusinessFlow;

namespace Kingdee.BOS.App.Core.Warn
{
    /// <summary>
    /// Every query and every writer created here uses the context passed to the base class.
    /// </summary>
    public class WarnReader : Kingdee.BOS.AppServer.AppServerObject
    {
        public WarnReader(BOS.Context ctx)
            : base(ctx)
        {
        }
        /// <summary>
        /// Builds message entities for resending the given execution detail ids. Each detail is
        /// joined with its execution result to get the warn id and with the receiving user to get
        /// the display name.
        /// </summary>
        internal List<object> GetExecuteDetailForResendByIds(List<string> ids)
        {
            // Each id is trimmed of surrounding single quotes, has inner quotes doubled and is
            // wrapped in quotes. Duplicates are dropped by Distinct before the ids are joined into
            // the IN list, so ids a, a and b'c become 'a','b''c'.
            string strSql = string.Format(@"select t.*,u.fname as ReceiversDisp ,r.fwarnid
            from t_bas_warnexecutedetail t 
            inner join t_bas_warnexecuteresult r on r.fexecuteresultid=t.fexecuteresultid 
            inner join t_sec_user u on u.fuserid=t.freceiverid 
            where t.fdetailid in ({0})", string.Join(",", ids.Distinct().Select(x => string.Format("'{0}'", (x ?? string.Empty).Trim('\'').Replace("'", "''"))).ToArray()));
            var dt = DBUtils.ExecuteDynamicObject(this.Context, strSql);
            var msgs = new List<object>();
            foreach (DynamicObject dr in dt)
            {
                int sendMode = 0;
                // A row is skipped without error if its send mode is missing or is not an integer,
                // and also if the mode lacks the message flag.
                if (int.TryParse(((dr["fsendmode"] ?? "").ToString()), out sendMode))
                {
                    var sm = (WarnEnums.SendModes)sendMode;
                    // Send mode is a bit set. A value that combines message with other modes still
                    // passes, because only the message bit is masked and compared.
                    if ((sm & WarnEnums.SendModes.message) == WarnEnums.SendModes.message)
                    {
                        // A fresh id and the current time are assigned, so each resend is a new
                        // message. The sender and receiver account columns must hold numeric text,
                        // or long.Parse throws.
                        MessageEntity msg = (MessageEntity)new DynamicObject(MessageEntity.MessageEntityType);
                        msg.CreateTime = DateTime.Now;
                        msg.MessageId = SequentialGuid.NewGuid().ToString();
                        msg.SenderId = long.Parse(dr["FSENDERACCOUNT"].ToString());
                        msg.ReceiverId = long.Parse(dr["FRECVEIVERACCOUNT"].ToString());
                        msg.MsgType = MessageType.notice;
                        msg.ObjectTypeId = dr["FObjectTypeId"].ToString();
                        msg.Title = (dr["FTitle"] ?? "").ToString();
                        msg.Content = (dr["FContent"] ?? "").ToString();
                        // The warn id taken from the execution result is carried in AttachData.
                        msg.AttachData = (dr["fwarnid"] ?? "").ToString();
                        msg.KeyValue = (dr["FKeyValue"] ?? "").ToString();
                        msg.ReceiversDisp = (dr["ReceiversDisp"] ?? "").ToString();
                        msgs.Add(msg);
                    }
                }

            }
            return msgs;
        }
        /// <summary>
        /// 检查是否有许可
        /// </summary>
        /// <returns></returns>
        internal bool WarnLicControl(WarnEnums.ExecuteType? executeType)
        {
            // Returns true at once on a non-encrypted deployment and false when no product model
            // is available. A full version runs the feature check and returns true; only the demo
            // version reaches the record count.
            if (VerificationUtil.NonEncrypted)
            {
                return true;
            }
            var svrDataCenter = ServiceHelper.GetService<IDataCenterService>();
            KDProduct productModel = svrDataCenter.GetProductModel(this.Context); ;
            if (productModel == null)
            {
                return false;
            }
            WarnScheduleExecuteTimeSpan nowTimeSpan = new WarnScheduleExecuteTimeSpan();
            // The timer starts before the remaining checks so that, if a precise run is rejected
            // below, the failed result written by WarnWriter carries the elapsed time.
            nowTimeSpan.Start();
            if (!productModel.BOS.IsDemoVersion)
            {
                FeatureVerifier.CheckFeature(this.Context, "BWFeatureRule");
                return true;
            }
            // The two branches count non-failed results, one in the live table and one in the
            // backup table, each in its own column with zero in the other. The union keeps both
            // rows unless both counts are zero; then one row remains and the sum is still zero.
            string strSql = string.Format(@"  select count(FEXECUTERESULTID) as fcount,0 as fcountEx from T_BAS_WarnExecuteResult where FEXECUTESTATUS<>'{0}'
                        union select 0 as fcount ,count(FEXECUTERESULTID) as fcountEx from T_BAS_WARNEXECUTERESULTBK where FEXECUTESTATUS<>'{0}'", Convert.ToChar(WarnEnums.ExecuteStatus.Failed));
            int resultCount = 0;
            using (var reader = DBUtils.ExecuteReader(this.Context, strSql))
            {
                while (reader.Read())
                {
                    // Summing both columns over all rows gives the total: 60 live and 45 backup
                    // records give 105.
                    resultCount += (int)DBReaderUtils.GetValue<int>(reader, "fcount") +
                        (int)DBReaderUtils.GetValue<int>(reader, "fcountEx");
                }
                reader.Close();
            }
            // The demo limit applies at 100 or more records, so the example total of 105 exceeds
            // it.
            if (resultCount >= 100)
            {

                string message = string.Format(ResManager.LoadKDString("演示版中，监控执行情况列表的记录数（含历史记录）超过{0}条，不能打开！", "002002030028095",
                                                                SubSystemType.SYSMGR), 100);
                // A precise run does not throw. Instead it records a failed execution result
                // against a new WarnSchedule, with the stopped timer, and returns false. Any other
                // execute type, including null, raises a business exception to the caller.
                if (executeType != null && executeType == WarnEnums.ExecuteType.Precisely)
                {
                    WarnSchedule schedule = new WarnSchedule();
                    WarnWriter writer = new WarnWriter(this.Context);
                    nowTimeSpan.Stop();
                    writer.RecordExecuteResult(schedule, null, nowTimeSpan, WarnEnums.ExecuteStatus.Failed, message, WarnEnums.ExecuteType.Precisely);
                    return false;
                }
                else
                {
                    throw new KDBusinessException("演示版限制", message);
                }
            }
            return true;
        }

        /// <summary>
        /// 获取预警方案，h如果指定列表则执行指定列表
        /// </summary>
        /// <returns></returns>
        internal IList<Schedule> GetWarnScheduleList(bool? isRun, WarnEnums.ExecuteType? executeType, params string[] warnIds)
        {
            List<Schedule> schedules = new List<Schedule>();
            ScheduleReader scheduleReader = new ScheduleReader();

            // The template schedule is fetched first. If it has no id, an empty list is returned
            // without querying solutions; otherwise each WarnSchedule is cloned from this
            // template.
            Schedule scheduleTemplate = scheduleReader.GetSchedule(base.Context, "10007");//模板信息
            if (StringUtils.IsEmpty(scheduleTemplate.ScheduleId))
            {
                return schedules;
            }
            WarnSchedule warnSchedule = null;

            // Each solution is inner-joined with its warn cycle, so a solution without a cycle is
            // not returned. The daily, weekly and monthly entry tables and the localized name are
            // left-joined, so their columns are null when absent, and NOW() supplies the database
            // server time.
            string strSql = @"
SELECT t1.FID
     , t1.FRUN
     , t1.FStatus
     , t1.FWARNLEVEL
     , t1.FWARNCYCLEID
     , t1.FWCPKID
     , t1.FWARNMSGID
     , t1.FWARNOBJECT
     , t1.FEXECUTETIME
     , t1.FBillNo AS FWarnBillNo
     , sl.FName AS FWarnName
     , t2.FUNIT
     , t2.FBEGINTIME
     , t2.FENDTIME
     , t2.FEXECUTETIME AS FCYEXECUTETIME
     , t3.FREPEATINTERVAL AS FREPEATINTERVALDAY
     , t4.FREPEATINTERVAL AS FREPEATINTERVALWEEK
     , t4.FMONDAY
     , t4.FTUESDAY
     , t4.FWEDNESDAY
     , t4.FTHURSDAY
     , t4.FFRILDAY
     , t4.FSATURDAY
     , t4.FSUNDAY
     , t5.FREPEATINTERVAL AS FREPEATINTERVALMONTH
     , t5.FMONTHDATETYPE
     , t5.FORDINALDAY
     , t5.FORDINALWEEK
     , t5.FORDINALWEEKDAY
     , NOW() AS FDateTime
     , t3.FISEXECUTEONETIME
     , t3.FINTERVALTIME
     , t3.FBEGINTIMEBYDAY
     , t3.FENDTIMEBYDAY
FROM
  T_BAS_WarnSolution t1
  INNER JOIN T_BAS_WARNCYCLE t2
    ON t1.FWARNCYCLEID = t2.FWARNCYCLEID
  LEFT JOIN T_BAS_WARNSOLUTION_L sl
    ON sl.FID = t1.FID AND sl.FLOCALEID = @FLOCALEID
  LEFT JOIN T_BAS_WARNCYCLEDAILYENTRY t3
    ON t2.FWARNCYCLEID = t3.FWARNCYCLEID
  LEFT JOIN T_BAS_WARNCYCLEWEEKENTRY t4
    ON t2.FWARNCYCLEID = t4.FWARNCYCLEID
  LEFT JOIN T_BAS_WARNCYCLEMONTHENTRY t5
    ON t2.FWARNCYCLEID = t5.FWARNCYCLEID
WHERE
  1 = 1
";
            List<SqlParam> sqlParams = new List<SqlParam>();
            // The solution name is read in the current user's locale.
            sqlParams.Add(new SqlParam("@FLOCALEID", System.Data.DbType.Decimal, Context.UserLocale.LCID));

            // Precise execution reads only solutions in the Local, ReceivedAndDone or Reached
            // status. Other execute types, including null, read solutions in any status.
            if (executeType == WarnEnums.ExecuteType.Precisely)
            {
                //正常服务
                strSql += string.Format(" AND  t1.FSTATUS IN ({0},{1},{2}) ",
                    (int)WarnEnums.ExecuteStatus.Local,
                    (int)WarnEnums.ExecuteStatus.ReceivedAndDone,
                    (int)WarnEnums.ExecuteStatus.Reached);
            }
            // A null isRun applies no filter. True or false restricts FRUN to '1' or '0'.
            if (isRun != null)
            {
                strSql += @" AND t1.FRUN=@FRUN ";

                sqlParams.Add(new SqlParam("@FRUN", System.Data.DbType.AnsiString, isRun.Value ? "1" : "0"));
            }
            // An empty or null id array reads every matching solution. Otherwise inner single
            // quotes in each id are doubled before it is quoted into the IN list.
            if (!ListUtils.IsEmpty(warnIds))
            {
                strSql += string.Format(" AND t1.FID in ({0}) ", string.Join(",", warnIds.Select(x => string.Format("'{0}'", (x ?? string.Empty).Replace("'", "''")))));
            }
            using (IDataReader reader = DBUtils.ExecuteReader(base.Context, strSql, sqlParams))
            {
                while (reader.Read())
                {
                    string warnid = reader["FID"] as string;
                    // The left joins can return several rows for one solution. A solution already
                    // in the list is skipped, so only its first row is packaged, and this check
                    // also keeps each warn id in the list at most once for SingleOrDefault.
                    warnSchedule = schedules.OfType<WarnSchedule>().SingleOrDefault(x => x.WarnId == warnid);
                    if (warnSchedule == null)
                    {
                        warnSchedule = new WarnSchedule(scheduleTemplate);
                        PackageWarnScheduleInfo(reader, warnSchedule);
                        schedules.Add(warnSchedule);
                    }
                }
                reader.Close();
            }
            return schedules;
        }

        private void UpdateExecuteTime(List<Schedule> lstSchedules)
        {
            WarnWriter warnWriter = new WarnWriter(this.Context);
            WarnScheduleHelper warnScheduleHelper = new WarnScheduleHelper();
            foreach (Schedule schedule in lstSchedules)
            {
                warnScheduleHelper.UpdateScheduleNextExecuteTime(schedule);
                warnWriter.UpdateExecuteTime(schedule);
            }
        }
        /// <summary>
        /// 打包过滤方案信息
        /// </summary>
        /// <param name="reader"></param>
        private void PackageWarnScheduleInfo(IDataReader reader, WarnSchedule warnSchedule)
        {
            warnSchedule.WarnCycleExecuteTime = Convert.ToDateTime(reader["FCYEXECUTETIME"]);
            warnSchedule.WarnId = reader["FID"] as string;
            // The schedule id becomes the template id, an underscore and the warn id, so each
            // solution gets its own id derived from the shared template.
            warnSchedule.ScheduleId = warnSchedule.ScheduleId + "_" + warnSchedule.WarnId;
            warnSchedule.WarnCycleId = reader["FWARNCYCLEID"] as string;
            warnSchedule.WCPKId = reader["FWCPKID"] as string;
            warnSchedule.WARNMSGID = reader["FWARNMSGID"] as string;
            warnSchedule.WarnObject = reader["FWARNOBJECT"] as string;
            warnSchedule.WarnBillNo = reader["FWarnBillNo"] as string;
            warnSchedule.WarnName = reader["FWarnName"] as string;
            warnSchedule.ExecuteIntervalUnit = (ExecuteIntervalUnit)Convert.ToInt32(reader["FUNIT"]);
            warnSchedule.BeginTime = Convert.ToDateTime(reader["FBEGINTIME"]);
            warnSchedule.EndTime = Convert.ToDateTime(reader["FENDTIME"]);
            warnSchedule.IsRun = (reader["FRUN"] ?? "").ToString() == "1";
            // The time helper is chosen by the interval unit and then loads its own columns from
            // the same row, so the unit must be set before this line.
            warnSchedule.WarnScheduleTime = WarnScheduleTime.GetInstance(warnSchedule.ExecuteIntervalUnit);
            warnSchedule.WarnScheduleTime.LoadData(reader);
            warnSchedule.Status = (ScheduleStatus)Convert.ToInt32(reader["FStatus"]);
            warnSchedule.Level = (WarnEnums.WarnLevel)Convert.ToInt32(reader["FWARNLEVEL"]);
            // DateTimeNow holds the database time from NOW(). GetNextExecuteTime compares against
            // this value instead of the local clock.
            warnSchedule.DateTimeNow = Convert.ToDateTime(reader["FDateTime"]);//服务器时间

            // Only the daily, weekly and monthly units set ExecuteInterval and ExecuteTime here;
            // any other unit leaves them untouched.
            switch (warnSchedule.ExecuteIntervalUnit)
            {
                case ExecuteIntervalUnit.Daily://执行区间类型为天数
                    warnSchedule.ExecuteInterval = Convert.ToInt32(reader["FREPEATINTERVALDAY"]);
                    // For daily cycles AnalyseExecuteTime moves the stored last execution time
                    // onto the cycle's time of day, unless the cycle time is later.
                    warnSchedule.ExecuteTime = AnalyseExecuteTime(warnSchedule.WarnCycleExecuteTime, Convert.ToDateTime(reader["FEXECUTETIME"]));
                    // IsExecuteOneTime is true only when FISEXECUTEONETIME is "1".
                    warnSchedule.IsExecuteOneTime = (reader["FISEXECUTEONETIME"] ?? "").ToString() == "1";
                    // A missing interval, begin or end-of-day value falls back to the current
                    // local time; a null column becomes an empty string through ToString.
                    warnSchedule.IntervalTime = (reader["FINTERVALTIME"].ToString() ?? "") == "" ? DateTime.Now : Convert.ToDateTime(reader["FINTERVALTIME"]);
                    warnSchedule.BeginTimeByDay = (reader["FBEGINTIMEBYDAY"] ?? "").ToString() == "" ? DateTime.Now : Convert.ToDateTime(reader["FBEGINTIMEBYDAY"]);
                    // The arguments are reversed here, with the end-of-day time first. If it is
                    // not later than the cycle time, the result is the cycle's date with the end
                    // time's time of day; otherwise the end time is kept as stored.
                    warnSchedule.EndTimeByDay = (reader["FENDTIMEBYDAY"] ?? "").ToString() == "" ? DateTime.Now : AnalyseExecuteTime(Convert.ToDateTime(reader["FENDTIMEBYDAY"]), warnSchedule.WarnCycleExecuteTime);
                    break;
                case ExecuteIntervalUnit.Weekly://执行区间类型为星期
                    // Weekly and monthly cycles take ExecuteTime as stored, and their next time is
                    // later computed by the WarnScheduleTime helper.
                    warnSchedule.ExecuteInterval = Convert.ToInt32(reader["FREPEATINTERVALWEEK"]);
                    warnSchedule.ExecuteTime = Convert.ToDateTime(reader["FEXECUTETIME"]);
                    break;
                case ExecuteIntervalUnit.Monthly://执行区间类型为月
                    warnSchedule.ExecuteInterval = Convert.ToInt32(reader["FREPEATINTERVALMONTH"]);
                    warnSchedule.ExecuteTime = Convert.ToDateTime(reader["FEXECUTETIME"]);
                    break;
            }
        }

        /// <summary>
        /// 执行当前时间
        /// </summary>
        /// <param name="WarnCycleExecuteTime">预警周期中配置的执行时间</param>
        /// <param name="ExecuteTime">上次的执行时间</param>
        /// <returns></returns>
        private DateTime AnalyseExecuteTime(DateTime WarnCycleExecuteTime, DateTime ExecuteTime)
        {
            // If the cycle time is not later than the given time, the result is the given time's
            // date joined with the cycle's time of day. For a cycle at 08:30 on day D and a last
            // run at 17:00 on a later day E, this gives 08:30 on day E. A cycle time later than
            // the given time is returned unchanged.
            if (DateTime.Compare(WarnCycleExecuteTime, ExecuteTime) <= 0)
            {
                string formatDt = ExecuteTime.ToString("yyyy/MM/dd");
                string formatTime = WarnCycleExecuteTime.ToString("HH:mm:ss");
                // The joined date and time text is parsed back by Convert.ToDateTime using the
                // current culture.
                DateTime newDt = Convert.ToDateTime(formatDt + " " + formatTime);
                return newDt;
            }
            return WarnCycleExecuteTime;
        }
        /// <summary>
        /// 创建预警服务封装
        /// </summary>
        /// <param name="ctx"></param>
        /// <returns></returns>
        private Schedule CreateWarnSchedule(Context ctx)
        {
            return new Schedule()
            {
                BeginTime = DateTime.MinValue,
                Context = ctx,
                EndTime = DateTime.MaxValue,
                ExecuteInterval = 1,
                ExecuteIntervalUnit = ExecuteIntervalUnit.Minute,
                ExecuteTime = DateTime.Now,
                IsAsyncJob = true,
                Name = new LocaleValue("warn schedule"),
                Description = new LocaleValue("warn schedule"),
                ScheduleId = "10007",
                Status = ScheduleStatus.Playing,
                ScheduleClass = "Kingdee.BOS.App.Core.WarnService,Kingdee.BOS.App.Core",
                Parameters = String.Empty,
                ParameterFormId = string.Empty,
                ScheduleTypeId = "10007"
            };
        }
    }

    /// <summary>
    /// 方案执行时间跨度
    /// 控制预警方案多线程执行下的单线程情况
    /// </summary>
    public class WarnScheduleExecuteTimeSpan
    {
        /// <summary>
        /// Both ends start at DateTime.MinValue, which the properties treat as not yet set.
        /// </summary>
        private DateTime dtStart = DateTime.MinValue;
        private DateTime dtEnd = DateTime.MinValue;
        /// <summary>
        /// 上次执行时间跨度
        /// </summary>
        /// <returns></returns>
        public TimeSpan LastTimeSpan
        {
            get
            {
                // LastTimeSpan stays TimeSpan.MinValue until a Start has been followed by a Stop,
                // and a new Start clears the end again.
                if (dtStart == DateTime.MinValue || dtEnd == DateTime.MinValue)
                {
                    return TimeSpan.MinValue;
                }
                return dtEnd - dtStart;
            }
        }
        public DateTime BeginTime
        {
            get
            {
                return dtStart;
            }
        }
        public DateTime EndTime
        {
            get
            {
                return dtEnd;
            }
        }
        /// <summary>
        /// 当前实际执行时间
        /// </summary>
        public TimeSpan RealTimeSpan
        {
            get
            {
                if (dtStart == DateTime.MinValue)
                {
                    return TimeSpan.MinValue;
                }
                // RealTimeSpan measures from the last Start to now, whether or not Stop has been
                // called.
                return DateTime.Now - dtStart;
            }
        }
        /// <summary>
        /// 是否忙碌
        /// </summary>
        public bool IsBusy
        {
            get;
            set;
        }
        /// <summary>
        /// 计时开始
        /// </summary>
        public void Start()
        {
            // Start clears the end time and marks the timer busy, and the busy flag is what lets
            // the next Stop record an end.
            dtStart = DateTime.Now;
            dtEnd = DateTime.MinValue;
            IsBusy = true;
        }
        /// <summary>
        /// 计时停止
        /// </summary>
        public void Stop()
        {
            // Stop records an end only while busy. A second Stop therefore keeps the first end
            // time, and a Stop without a Start does nothing.
            if (IsBusy)
            {
                dtEnd = DateTime.Now;
                IsBusy = false;
            }
        }
    }
}

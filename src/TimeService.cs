/*
 * Resolves time zones and current times for a context. Each current-time method reads the database
 * clock with NOW(), then converts it from the context's system time zone into a user, organization
 * or given zone. Time zone lists come from T_BD_TIMEZONES joined to names in the user's locale,
 * and lookups by id or UTC offset filter that list. The data center's system zone id is read from
 * and written to the BD_GlobalizationSettings system parameter.
 */
namespace Kingdee.BOS.App.Core
{
    using Kingdee.BOS;
    using Kingdee.BOS.BusinessEntity;
    using Kingdee.BOS.Contracts;
    using Kingdee.BOS.Core.Metadata;
    using Kingdee.BOS.Log;
    using Kingdee.BOS.Resource;
    using Kingdee.BOS.Orm.DataEntity;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using Kingdee.BOS.App.Data;
    using Kingdee.BOS.Util;
    using System;

    public class TimeService : ITimeService
    {
        public List<KDTimeZone> GetTimeZones(Context ctx)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("select t1.FId,t1.FNumber,t2.FName,t2.FLOCALEID,t1.FTimeOffset,t1.FForbidStatus,t1.FDocumentStatus from T_BD_TIMEZONES t1");
            // The left join keeps zones that have no name row for the user's locale, so FName and
            // FLOCALEID can come back empty for those rows.
            sb.AppendLine(string.Format(" left join T_BD_TIMEZONES_L t2 on t1.FId=t2.FId AND t2.FLOCALEID={0}", ctx.UserLocale.LCID));

            DynamicObjectCollection rows = DBUtils.ExecuteDynamicObject(ctx, sb.ToString(), null, null, System.Data.CommandType.Text);

            // An empty table is treated as an error rather than returning an empty list, so
            // callers of this method never get an empty list.
            if (rows.Count == 0)
            {
                throw new KDException("####", ResManager.LoadKDString(
                    "未获取到时区信息", "002002030008170", SubSystemType.BOS));
            }
            return KDTimeZone.ConvertToKDTimeZones(rows).Values.ToList();
        }

        public DateTime GetDateTime(Context ctx, KDTimeZone timezone)
        {
            if (timezone == null)
            {
                throw new ArgumentNullException("timezone = null");
            }

            // The base time is the database server's clock, not the application server's, and it
            // is read as being in ctx.SystemTimeZone.
            var systime = GetSystemDateTime(ctx);

            return ctx.SystemTimeZone.ConvertTime(systime, timezone);
        }

        public DateTime GetUserDateTime(Context ctx)
        {
            if (ctx.CurrentUserTimeZone == null)
            {
                throw new KDException("#####", ResManager.LoadKDString(
                    "当Context对象的用户时区为空时，不能获取当前用户时区时间", 
                    "002002030002305", SubSystemType.BOS));
            }

            // Goes through GetDateTime, so the result is the database time converted into the
            // user's zone.
            return GetDateTime(ctx, ctx.CurrentUserTimeZone);
        }

        public DateTime GetSystemDateTime(Context ctx)
        {
            string sql = string.Format("select NOW()");

            using (IDataReader reader = DBUtils.ExecuteReader(ctx, sql))
            {
                // The query returns at most one row. If no row is read, control falls through to
                // the exception below instead of returning a default date.
                if (reader.Read())
                {
                    return reader.GetDateTime(0);
                }
            }

            throw new KDException("#####", ResManager.LoadKDString(
                "获取当前系统时间时，返回了空值", "002002030002308", SubSystemType.BOS));
        }

        public DateTime GetOrgDateTime(Context ctx, long orgId)
        {
            IOrganizationService orgService = ServiceFactory.GetService<IOrganizationService>(ctx);
            KDTimeZone orgtimezone = orgService.GetOrgTimeZone(ctx, orgId);

            // If the organization has no time zone, GetDateTime throws ArgumentNullException.
            return GetDateTime(ctx, orgtimezone);
        }

        public KDTimeZone GetDataCenterSysTimeZone(Context ctx)
        {
            try
            {
                ISystemParameterService service = ServiceFactory.GetService<ISystemParameterService>(ctx);
                DynamicObject parameterObj = service.Load(ctx, 0L, 0L, "BD_GlobalizationSettings", 0L, true);
                // This id is used when the parameter is missing, empty or not positive, and the
                // fallback zone below uses the same id.
                long systimezoneid = 230L;
                if (parameterObj != null)
                {
                    object value = parameterObj["SysTimeZone_Id"];
                    if (null != value && !ObjectUtils.IsNullOrEmptyOrWhiteSpace(value.ToString()))
                    {
                        long timeZoneId = Convert.ToInt64(value.ToString());
                        if (timeZoneId > 0L)
                        {
                            systimezoneid = timeZoneId;
                        }
                    }
                    Convert.ToBoolean(parameterObj["FCheckBox"]);
                    if (!ObjectUtils.IsNullOrEmptyOrWhiteSpace(parameterObj["EnableCHS2CHT"].ToString()))
                    {
                        bool.Parse(parameterObj["EnableCHS2CHT"].ToString());
                    }
                }
                ServiceHelper.GetService<ITimeService>();
                List<KDTimeZone> list = GetTimeZones(ctx);
                // Returns null if no loaded zone has the chosen id. This case does not reach the
                // catch block.
                return list.FirstOrDefault(c => c.Id == systimezoneid);
            }
            catch (Exception exception)
            {
                Logger.Info("BOS", string.Format("get system time zone is error.msg:{0}", exception.Message));
                LocaleValue localValue = new LocaleValue();
                localValue.Add(new KeyValuePair<int, string>(2052, "东八区"));
                // The offset is 480 minutes, which is UTC+8:00.
                return new KDTimeZone(230, "1078_SYS", localValue, new TimeSpan(0, 480, 0), true);
            }
        }

        public KDTimeZone GetTimeZoneByUTCTimeoffset(Context ctx, long timeoffset)
        {
            // The offset is matched in minutes, so 480 finds a zone at +8:00 and -300 finds one at
            // -5:00. Returns null when nothing matches, and the first match when several zones
            // share an offset.
            return GetTimeZones(ctx).FirstOrDefault(c => c.UtcOffset.TotalMinutes == timeoffset);
        }

        public ResultInfo SetDataCenterSysTimeZone(Context ctx, KDTimeZone kdTimeZone)
        {
            if (kdTimeZone == null)
            {
                throw new ArgumentNullException("kdTimeZone");
            }
            try
            {
                IMetaDataService metadataservice = ServiceFactory.GetMetaDataService(ctx);
                FormMetadata metadatamamager = metadataservice.Load(ctx, "BD_GlobalizationSettings",true) as FormMetadata;
                BusinessInfo info = metadatamamager.BusinessInfo;

                ISystemParameterService service = ServiceFactory.GetService<ISystemParameterService>(ctx);
                DynamicObject parameterObj = service.Load(ctx, 0L, 0L, "BD_GlobalizationSettings", 0L, true);
                // When the parameter object cannot be loaded, nothing is saved but the method
                // still reports success.
                if (null != parameterObj)
                {
                    parameterObj["SysTimeZone_Id"] = kdTimeZone.Id;
                    service.Save(ctx, info, parameterObj, 0L, 0L, true, 0L, string.Empty);
                }
                return new ResultInfo() { Successful = true };
            }
            catch (Exception exception)
            {
                // Errors are logged and returned as an unsuccessful ResultInfo rather than thrown,
                // so callers must check Successful.
                Logger.Info("BOS", string.Format("save system time zone is error.msg:{0}",exception.Message));
                return new ResultInfo() { Successful = false };
            }
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.BusinessEntity.UserManager.TimeLimitRule: a login time window, read from its stored data object.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.BusinessEntity.UserManager
{
    public class TimeLimitRule
    {
        public TimeLimitRule(DynamicObject obj)
        {
            Func<string, object> get = name => obj != null && obj.Contains(name) ? obj[name] : null;
            OrgID = ObjectUtils.Object2Int64(get("OrgID"));
            LimitType = (LimitType)ObjectUtils.Object2Int(get("LimitType"));
            StartTime = get("StartTime") is DateTime ? (DateTime)get("StartTime") : DateTime.MinValue;
            EndTime = get("EndTime") is DateTime ? (DateTime)get("EndTime") : DateTime.MaxValue;
            DayOfWeeks = new List<DayOfWeek>();
            foreach (string part in ObjectUtils.GetString(get("DayOfWeeks")).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                DayOfWeeks.Add((DayOfWeek)int.Parse(part.Trim()));
            }
        }

        public long OrgID { get; set; }

        public LimitType LimitType { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public List<DayOfWeek> DayOfWeeks { get; set; }
    }

    public enum LimitType
    {
        EveryDay = 0,
        CalendarDate = 1,
        WeekDay = 2
    }
}

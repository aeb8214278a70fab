// Stand-in for the platform's Kingdee.BOS.Core.Warn.Time.WarnScheduleTime: the next run time of an alert cycle (day, week, month).
using System;
using System.Data;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS.Core.Warn.Time
{
    public class WarnScheduleTime
    {
        protected WarnScheduleTime(ExecuteIntervalUnit unit)
        {
            this.Unit = unit;
            this.Interval = 1;
        }

        public ExecuteIntervalUnit Unit { get; private set; }

        public int Interval { get; set; }

        public static WarnScheduleTime GetInstance(ExecuteIntervalUnit unit)
        {
            return new WarnScheduleTime(unit);
        }

        public void LoadData(IDataReader reader)
        {
            string column = this.IntervalColumn();
            for (int i = 0; column != null && i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), "F" + column, StringComparison.OrdinalIgnoreCase))
                {
                    this.SetInterval(reader.GetValue(i));
                }
            }
        }

        public void LoadData(DynamicObject data)
        {
            string column = this.IntervalColumn();
            if (column != null && data.DynamicObjectType.Properties.ContainsKey(column))
            {
                this.SetInterval(data[column]);
            }
        }

        public DateTime GetNextDateTime(DateTime cycleExecuteTime, DateTime now, bool includeNow)
        {
            DateTime next = cycleExecuteTime;
            while (includeNow ? next < now : next <= now)
            {
                switch (this.Unit)
                {
                    case ExecuteIntervalUnit.Minute:
                        next = next.AddMinutes(this.Interval);
                        break;
                    case ExecuteIntervalUnit.Day:
                        next = next.AddDays(this.Interval);
                        break;
                    case ExecuteIntervalUnit.Week:
                        next = next.AddDays(7 * this.Interval);
                        break;
                    case ExecuteIntervalUnit.Month:
                        next = next.AddMonths(this.Interval);
                        break;
                    case ExecuteIntervalUnit.Year:
                        next = next.AddYears(this.Interval);
                        break;
                    default:
                        return next;
                }
            }
            return next;
        }

        private string IntervalColumn()
        {
            switch (this.Unit)
            {
                case ExecuteIntervalUnit.Day:
                    return "REPEATINTERVALDAY";
                case ExecuteIntervalUnit.Week:
                    return "REPEATINTERVALWEEK";
                case ExecuteIntervalUnit.Month:
                    return "REPEATINTERVALMONTH";
                default:
                    return null;
            }
        }

        private void SetInterval(object value)
        {
            int interval;
            if (value != null && value != DBNull.Value && int.TryParse(value.ToString(), out interval) && interval > 0)
            {
                this.Interval = interval;
            }
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.KDTimeZone: a time zone of the T_BD_TIMEZONES table, by its offset from UTC.
using System;
using System.Collections.Generic;
using Kingdee.BOS.Orm.DataEntity;

namespace Kingdee.BOS
{
    public class KDTimeZone
    {
        public static readonly DateTime MinSystemDateTime = new DateTime(1900, 1, 1);

        public static readonly DateTime MaxSystemDateTime = new DateTime(9999, 12, 31);

        public KDTimeZone(long id, string number, LocaleValue name, TimeSpan utcOffset, bool isEnabled)
        {
            this.Id = id;
            this.Number = number;
            this.Name = name;
            this.UtcOffset = utcOffset;
            this.IsEnabled = isEnabled;
        }

        public long Id { get; set; }

        public string Number { get; set; }

        public LocaleValue Name { get; set; }

        public TimeSpan UtcOffset { get; set; }

        public bool IsEnabled { get; set; }

        // A time of this zone as the same instant in the target zone.
        public DateTime ConvertTime(DateTime dateTime, KDTimeZone target)
        {
            return target == null ? dateTime : dateTime - this.UtcOffset + target.UtcOffset;
        }

        // A row with FId, FNumber, FName, FLOCALEID, FTimeOffset (minutes) and FForbidStatus.
        public static KDTimeZone FromDynamicObject(DynamicObject row)
        {
            LocaleValue name = new LocaleValue();
            if (row["FLOCALEID"] != null)
            {
                name[Convert.ToInt32(row["FLOCALEID"])] = Convert.ToString(row["FName"]);
            }
            return new KDTimeZone(Convert.ToInt64(row["FId"]), Convert.ToString(row["FNumber"]), name,
                TimeSpan.FromMinutes(Convert.ToDouble(row["FTimeOffset"] ?? 0)), Convert.ToString(row["FForbidStatus"]) != "B");
        }

        public static Dictionary<long, KDTimeZone> ConvertToKDTimeZones(DynamicObjectCollection rows)
        {
            Dictionary<long, KDTimeZone> zones = new Dictionary<long, KDTimeZone>();
            foreach (DynamicObject row in rows)
            {
                KDTimeZone zone = FromDynamicObject(row);
                KDTimeZone known;
                if (zones.TryGetValue(zone.Id, out known))
                {
                    foreach (KeyValuePair<int, string> item in zone.Name)
                    {
                        known.Name[item.Key] = item.Value;
                    }
                }
                else
                {
                    zones.Add(zone.Id, zone);
                }
            }
            return zones;
        }
    }
}

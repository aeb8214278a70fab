// Stand-in for the platform's Kingdee.BOS.Core.Warn.WarnClearRuleSetting: when alert history is cleared and how many months are kept (stored as JSON).
using System;
using Newtonsoft.Json;

namespace Kingdee.BOS.Core.Warn
{
    public class WarnClearRuleSetting
    {
        public bool IsEnabled { get; set; }

        public int LastMonth { get; set; }

        public DateTime ClearTime { get; set; }

        public DateTime NextTime { get; set; }

        public static WarnClearRuleSetting Deserialize(string json)
        {
            return string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<WarnClearRuleSetting>(json);
        }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public DateTime GetClearDateTime()
        {
            DateTime day = this.NextTime == default(DateTime) ? DateTime.Now.Date : this.NextTime.Date;
            return day.Add(this.ClearTime.TimeOfDay);
        }

        public void ComputeNextTime()
        {
            DateTime next = DateTime.Now.Date.AddDays(1).Add(this.ClearTime.TimeOfDay);
            this.NextTime = next;
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Warn.WarnClearRuleTaskInfo: the lock that lets one server at a time clear alert history (stored as JSON).
using System;
using Newtonsoft.Json;

namespace Kingdee.BOS.Core.Warn
{
    public class WarnClearRuleTaskInfo
    {
        private static readonly TimeSpan LockTimeout = TimeSpan.FromHours(3);

        public string TaskId { get; set; }

        public int TaskState { get; set; }

        public DateTime LockTime { get; set; }

        public static WarnClearRuleTaskInfo Deserialize(string json)
        {
            return string.IsNullOrWhiteSpace(json) ? new WarnClearRuleTaskInfo() : JsonConvert.DeserializeObject<WarnClearRuleTaskInfo>(json);
        }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool TaskIsReady()
        {
            return this.TaskState == 0 || this.LockTime.Add(LockTimeout) < DateTime.Now;
        }

        public string CreatNewTask()
        {
            return Guid.NewGuid().ToString();
        }

        public void SetLock(string taskId)
        {
            this.TaskId = taskId;
            this.TaskState = 1;
            this.LockTime = DateTime.Now;
        }

        public bool CheckVaildLockTask(string taskId)
        {
            return this.TaskState == 1 && this.TaskId == taskId;
        }

        public void SetUnLock()
        {
            this.TaskState = 0;
            this.TaskId = null;
        }
    }
}

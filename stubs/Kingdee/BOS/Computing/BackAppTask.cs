// Stand-in for the platform's Kingdee.BOS.Computing.BackAppTask: a task handed to the background computing service.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Kingdee.BOS.Computing
{
    public class BackAppTask
    {
        public string ComputeId { get; set; }

        public Context BOSContext { get; set; }

        public long OriginatorId { get; set; }

        public Type ExecutorType { get; set; }

        public string Title { get; set; }

        public Dictionary<string, object> Properties { get; set; }

        public string SerializedProperties { get; private set; }

        public ComputeStatus Status { get; set; }

        public ComputePriority Priority { get; set; }

        public int Progress { get; set; }

        public string ProgressDescri { get; set; }

        // Keeps the properties as they are now, in text, for the task's later run.
        public void SerializeProperties(bool indented)
        {
            SerializedProperties = JsonConvert.SerializeObject(Properties, indented ? Formatting.Indented : Formatting.None,
                new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
        }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Schedules.AsyncMessage: work handed to a message queue to be done later by an IAsyncService.
using System;

namespace Kingdee.BOS.Core.Schedules
{
    [Serializable]
    public class AsyncMessage
    {
        public Context Context { get; set; }

        public string ServiceType { get; set; }

        public object DataInfo { get; set; }

        // The kind of queue message, stored as one character.
        public char MqMsgType { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ThirdSystem.MessageLog.LogInfoEntry: one platform's send of a logged message.
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.ThirdSystem.MessageLog
{
    public class LogInfoEntry
    {
        public long FId { get; set; }

        public long EntryId { get; set; }

        public string PlatformType { get; set; }

        public string EId { get; set; }

        public bool IsSuccess { get; set; }

        public string MsgId { get; set; }

        public string ResultMsg { get; set; }

        public int ResultCode { get; set; }

        public string InvalidUser { get; set; }

        public List<LogInfoEntryReceiver> LogInfoEntryReceivers { get; set; }
    }
}

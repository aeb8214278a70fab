// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ThirdSystem.MessageLog.LogInfo: a logged third-platform message (T_MOB_STDINTMSGLOG).
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.BusinessEntity.ThirdSystem.MessageLog
{
    public class LogInfo
    {
        public long Id { get; set; }

        public DateTime MsgTime { get; set; }

        public ThirdPlatformMsgType MsgType { get; set; }

        public string MsgSource { get; set; }

        public string IsSuccess { get; set; }

        public string FormUserId { get; set; }

        public long Timestamp { get; set; }

        public string Nonce { get; set; }

        public string MsgTitle { get; set; }

        public string MsgContent { get; set; }

        public string PicUrl { get; set; }

        public string Url { get; set; }

        public string SubTitle { get; set; }

        public string BizId { get; set; }

        public List<LogInfoEntry> LogInfoEntries { get; set; }
    }
}

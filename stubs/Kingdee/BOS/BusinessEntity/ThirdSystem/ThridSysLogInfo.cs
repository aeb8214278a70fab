// Stand-in for the platform's Kingdee.BOS.BusinessEntity.ThirdSystem.ThridSysLogInfo: one logged call of a third-party system.
using System;

namespace Kingdee.BOS.BusinessEntity.ThirdSystem
{
    public class ThridSysLogInfo
    {
        public DateTime ReceiveTime { get; set; }

        public DateTime SendTime { get; set; }

        public int InterfaceType { get; set; }

        public string MsgSource { get; set; }

        public string MsgSummary { get; set; }

        public string MsgInfo { get; set; }

        public string ResultInfo { get; set; }

        public bool Issuccess { get; set; }
    }
}

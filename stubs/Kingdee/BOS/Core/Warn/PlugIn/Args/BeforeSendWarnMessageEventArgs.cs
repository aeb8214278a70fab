// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.Args.BeforeSendWarnMessageEventArgs: what alert plug-ins get before an alert's messages are sent.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.Core.Warn.PlugIn.Args
{
    public class BeforeSendWarnMessageEventArgs
    {
        public BeforeSendWarnMessageEventArgs(WarnSchedule warnSchedule, WarnMessage warnMessage, WarnSoultionData warnSoultionData, Context context)
        {
            this.WarnSchedule = warnSchedule;
            this.WarnMessage = warnMessage;
            this.WarnSoultionData = warnSoultionData;
            this.Context = context;
        }

        public WarnSoultionData WarnSoultionData { get; private set; }

        public WarnSchedule WarnSchedule { get; private set; }

        public WarnMessage WarnMessage { get; private set; }

        public Context Context { get; private set; }

        public bool Cancel { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.Args.AfterParseWarnMessageEventArgs: what alert plug-ins get after an alert's messages are built.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.Core.Warn.PlugIn.Args
{
    public class AfterParseWarnMessageEventArgs
    {
        public AfterParseWarnMessageEventArgs(WarnSchedule warnSchedule, WarnMessage warnMessage, Context context)
            : this(null, warnSchedule, warnMessage, context)
        {
        }

        public AfterParseWarnMessageEventArgs(WarnSoultionData warnSoultionData, WarnSchedule warnSchedule, WarnMessage warnMessage, Context context)
        {
            this.WarnSoultionData = warnSoultionData;
            this.WarnSchedule = warnSchedule;
            this.WarnMessage = warnMessage;
            this.Context = context;
        }

        public WarnSoultionData WarnSoultionData { get; private set; }

        public WarnSchedule WarnSchedule { get; private set; }

        public WarnMessage WarnMessage { get; private set; }

        public Context Context { get; private set; }

        public bool Cancel { get; set; }
    }
}

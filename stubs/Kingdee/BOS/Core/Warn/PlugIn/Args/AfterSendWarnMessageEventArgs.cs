// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.Args.AfterSendWarnMessageEventArgs: what alert plug-ins get after an alert's messages are sent.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.Core.Warn.PlugIn.Args
{
    public class AfterSendWarnMessageEventArgs
    {
        public AfterSendWarnMessageEventArgs(WarnSoultionData warnSoultionData, WarnMessage warnMessage, WarnSendMessageCollection warnSendMessageCollection, Context context)
        {
            this.WarnSoultionData = warnSoultionData;
            this.WarnMessage = warnMessage;
            this.WarnSendMessageCollection = warnSendMessageCollection;
            this.Context = context;
        }

        public WarnSoultionData WarnSoultionData { get; private set; }

        public WarnMessage WarnMessage { get; private set; }

        public WarnSendMessageCollection WarnSendMessageCollection { get; private set; }

        public Context Context { get; private set; }

        public bool Cancel { get; set; }
    }
}

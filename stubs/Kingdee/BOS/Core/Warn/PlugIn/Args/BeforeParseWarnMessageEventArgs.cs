// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.Args.BeforeParseWarnMessageEventArgs: what alert plug-ins get before an alert's messages are built.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.Core.Warn.PlugIn.Args
{
    public class BeforeParseWarnMessageEventArgs
    {
        public BeforeParseWarnMessageEventArgs(WarnSchedule warnSchedule, WarnMessage warnMessage, List<string> keyValueFieldNames, WarnSoultionData warnSoultionData, Context context)
        {
            this.WarnSchedule = warnSchedule;
            this.WarnMessage = warnMessage;
            this.KeyValueFieldNames = keyValueFieldNames;
            this.WarnSoultionData = warnSoultionData;
            this.Context = context;
        }

        public WarnSoultionData WarnSoultionData { get; private set; }

        public WarnSchedule WarnSchedule { get; private set; }

        public WarnMessage WarnMessage { get; private set; }

        public List<string> KeyValueFieldNames { get; private set; }

        public Context Context { get; private set; }

        public bool Cancel { get; set; }
    }
}

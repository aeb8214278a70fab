// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.Args.ExcuteWarnParseEventArgs: what alert plug-ins get when an alert plan reads its data.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.Core.Warn.PlugIn.Args
{
    public class ExcuteWarnParseEventArgs
    {
        public ExcuteWarnParseEventArgs(WarnSchedule warnSchedule, WarnCondition warnCondition, WarnMessage warnMessage, WarnSoultionData warnSoultionData, Context context)
        {
            this.WarnSchedule = warnSchedule;
            this.WarnCondition = warnCondition;
            this.WarnMessage = warnMessage;
            this.WarnSoultionData = warnSoultionData;
            this.Context = context;
        }

        public WarnSoultionData WarnSoultionData { get; private set; }

        public WarnSchedule WarnSchedule { get; private set; }

        public WarnCondition WarnCondition { get; private set; }

        public WarnMessage WarnMessage { get; private set; }

        public Context Context { get; private set; }
    }
}

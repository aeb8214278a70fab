// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.Args.AfterWarnConditionParseArgs: what alert plug-ins get after an alert's condition becomes a filter.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.Core.Warn.PlugIn.Args
{
    public class AfterWarnConditionParseArgs
    {
        public AfterWarnConditionParseArgs(WarnCondition warnCondition)
            : this(warnCondition, null, null)
        {
        }

        public AfterWarnConditionParseArgs(WarnCondition warnCondition, WarnSoultionData warnSoultionData, Context context)
        {
            this.WarnCondition = warnCondition;
            this.WarnSoultionData = warnSoultionData;
            this.Context = context;
        }

        public WarnCondition WarnCondition { get; private set; }

        public WarnSoultionData WarnSoultionData { get; private set; }

        public Context Context { get; private set; }

        public string Filter { get; set; }
    }
}

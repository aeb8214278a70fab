// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.Args.AfterBuildMessageItemEventArgs: what alert plug-ins get after one alert message is built.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.Core.Warn.PlugIn.Args
{
    public class AfterBuildMessageItemEventArgs
    {
        public AfterBuildMessageItemEventArgs(WarnMessageItem warnMessageItem, WarnSoultionData warnSoultionData, WarnMessage warnMessage, Context context)
        {
            this.WarnMessageItem = warnMessageItem;
            this.WarnSoultionData = warnSoultionData;
            this.WarnMessage = warnMessage;
            this.Context = context;
        }

        public WarnMessageItem WarnMessageItem { get; private set; }

        public WarnSoultionData WarnSoultionData { get; private set; }

        public WarnMessage WarnMessage { get; private set; }

        public Context Context { get; private set; }
    }
}

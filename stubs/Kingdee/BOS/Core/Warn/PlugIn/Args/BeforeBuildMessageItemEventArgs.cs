// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.Args.BeforeBuildMessageItemEventArgs: what alert plug-ins get before one alert message is built from a row.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.Core.Warn.PlugIn.Args
{
    public class BeforeBuildMessageItemEventArgs
    {
        public BeforeBuildMessageItemEventArgs(WarnRowData rowData, WarnSoultionData warnSoultionData, WarnMessage warnMessage, Context context)
        {
            this.RowData = rowData;
            this.WarnSoultionData = warnSoultionData;
            this.WarnMessage = warnMessage;
            this.Context = context;
        }

        public WarnRowData RowData { get; private set; }

        public WarnSoultionData WarnSoultionData { get; private set; }

        public WarnMessage WarnMessage { get; private set; }

        public Context Context { get; private set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.Args.AfterProcessLightAppMessageEventArgs: what light-app alert plug-ins get after one alert message is processed.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.Core.Warn.PlugIn.Args
{
    public class AfterProcessLightAppMessageEventArgs
    {
        public AfterProcessLightAppMessageEventArgs(WarnSoultionData warnSoultionData, List<WarnMessageDataKeyValueItem> messageItems, string messageId, Context context)
        {
            this.WarnSoultionData = warnSoultionData;
            this.MessageItems = messageItems;
            this.MessageId = messageId;
            this.Context = context;
        }

        public WarnSoultionData WarnSoultionData { get; private set; }

        public List<WarnMessageDataKeyValueItem> MessageItems { get; private set; }

        public string MessageId { get; private set; }

        public Context Context { get; private set; }
    }
}

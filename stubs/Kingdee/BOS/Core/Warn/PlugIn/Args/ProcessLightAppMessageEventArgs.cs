// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.Args.ProcessLightAppMessageEventArgs: what light-app alert plug-ins get to process one alert message.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.Core.Warn.PlugIn.Args
{
    public class ProcessLightAppMessageEventArgs
    {
        public ProcessLightAppMessageEventArgs(WarnSoultionData warnSoultionData, List<WarnMessageDataKeyValueItem> messageItems, string messageId, Context context)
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

        public bool Cancel { get; set; }

        public bool IsProcessed { get; set; }
    }
}

// Stand-in for the platform's Kingdee.BOS.Core.Warn.PlugIn.Args.BeforeProcessLightAppMessageEventArgs: what light-app alert plug-ins get before alert messages are processed.
using System.Collections.Generic;
using Kingdee.BOS.Core.Warn.Message;

namespace Kingdee.BOS.Core.Warn.PlugIn.Args
{
    public class BeforeProcessLightAppMessageEventArgs
    {
        public BeforeProcessLightAppMessageEventArgs(WarnSoultionData warnSoultionData, Context context)
        {
            this.WarnSoultionData = warnSoultionData;
            this.Context = context;
            this.PermissionItemId = string.Empty;
            this.PermissionFailedMessage = string.Empty;
        }

        public WarnSoultionData WarnSoultionData { get; private set; }

        public Context Context { get; private set; }

        public string PermissionItemId { get; set; }

        public string PermissionFailedMessage { get; set; }

        public bool Cancel { get; set; }
    }
}
